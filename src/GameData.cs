/*
 * Tracks one tank's combat state. It applies damage, healing and timed auras to a PlayerTmpl stat
 * block, keeps the floating HP bar's fill rate in step, and reports stat changes to GameMaster.
 * Start builds one GameAura per aura type and Update ticks them every frame, with onAuraDead
 * registered as each aura's callback. Effects are applied once in onAuraStart and reversed by the
 * matching case in onAuraDead, so the two switches must stay paired.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("TankLogic/GameData")]
public class GameData : MonoBehaviour
{
	public PlayerTmpl template;
	public Player ply;
	public bool dead;

	public Transform unrotates;
	public Transform charName;
	public AudioSource hurtSound;
	public AudioSource dieSound;
	public NamePlane.TextPlane namePlane;
	public NamePlane.HPPlane hpPlane;

	protected Transform mTankBody;

	void Start()
	{
		this.dead = false;

		// Indexed by (int)GameAura.Type, so slot i holds the aura of type i. mAuras stays null
		// until Start runs.
		this.mAuras = new GameAura[(int)GameAura.Type.Max];
		for ( int i = 0; i < this.mAuras.Length; ++i )
		{
			this.mAuras[i] = new GameAura();
			this.mAuras[i].type = (GameAura.Type )i;
			this.mAuras[i].callback += onAuraDead;
		}
		this.gameAuras.Clear( );
	}

	void Update()
	{
		foreach( GameAura aura in this.mAuras )
		{
			aura.update();
		}
	}

	void OnCollisionEnter( Collision col )
	{
	}

	void OnTriggerEnter( Collider col )
	{
	}

	public void onDataChanged( PlayerTmpl t )
	{
		// Plays the hurt effect only when health drops by more than 1: 50 to 48.5 plays it (49.5 <
		// 50), but 50 to 49.5 does not. From onHealthChanged, t is this.template with health
		// already set, so this test cannot pass.
		if ( t.health + 1.0f < this.template.health )
		{
			GameMaster.Instance.playerHurtEffect( this );
		}

		// The incoming template's props are discarded and the array held before the swap is kept.
		int[] propIDs = this.template.props;
		this.template = t;
		this.template.props = propIDs;

		GameMaster.Instance.onPlayerStatsChanged( this.ply );

		if ( this.hpPlane != null )
		{
			this.hpPlane.rate = this.template.health / this.template.maxHealth;
		}
	}

	public void onHealthChanged( float h )
	{
		this.template.health = h;
		this.onDataChanged( this.template );
	}

	public void onDamaged( Transform att, float dmg )
	{
		this.onDamaged( att, dmg, HurtType.Self, 0, false );
	}
	
	public void onDamaged( Transform att, float dmg, HurtType ht )
	{
		this.onDamaged( att, dmg, ht, 0, false );
	}

	// HurtType will effect the dead reason
	public void onDamaged( Transform att, float dmg, HurtType ht, int weaponID, bool headshot = false )
	{
		// Armor absorbs each hit whole up to its value: with armor 20, a 15 hit does nothing and a
		// 50 hit removes 30 health. Invincible adds 100 to armor.
		if ( dmg <= this.template.armor ) return;

		this.template.health -= ( dmg - this.template.armor );

		GameMaster.Instance.playerHurtEffect( this );

		// On death, health is clamped to 0 and dead is set before GameMaster is told, so onHealth
		// ignores later healing.
		if ( this.template.health <= 0 )
		{
			this.template.health = 0;
			this.dead = true;

			GameMaster.Instance.onPlayerDead( att, this.transform, ht, weaponID, headshot, 1 );
		}
		else if ( this.template.health >= this.template.maxHealth )
		{
			this.template.health = this.template.maxHealth;
		}

		if ( this.hpPlane != null )
		{
			this.hpPlane.rate = this.template.health / this.template.maxHealth;
		}
		GameMaster.Instance.onPlayerStatsChanged( this.ply );
	}
	
	public void onHealth( float hp )
	{
		// Healing is ignored while dead. Otherwise health is clamped to 0..maxHealth, so 80 + 100
		// with max 100 ends at 100.
		if ( this.dead ) return;

		this.template.health += hp;
		if ( this.template.health <= 0 )
		{
			this.template.health = 0;
		}
		else if ( this.template.health >= this.template.maxHealth )
		{
			this.template.health = this.template.maxHealth;
		}

		if ( this.hpPlane != null )
		{
			this.hpPlane.rate = this.template.health / this.template.maxHealth;
		}
		GameMaster.Instance.onPlayerStatsChanged( this.ply );
	}

	GameAura[] mAuras;

	public List<GameAura.Type> gameAuras = new List<GameAura.Type>( );
	public void onAura( GameAura aura )
	{
		if ( aura.type <= GameAura.Type.Invalid || aura.type >= GameAura.Type.Max ) return;

		int index = (int)aura.type;
		// Effects start only when the slot's timer has run out. Reapplying a running aura just
		// refreshes remain and caster, so Powerful's +100 damage never stacks.
		if ( this.mAuras[index].remain <= 0f )
		{
			this.onAuraStart( aura );
		}
		this.mAuras[index].remain = aura.remain;
		this.mAuras[index].caster = aura.caster;
		GameMaster.Instance.onPlayerStatsChanged( this.ply );
	}

	public bool hasAura( GameAura.Type auraType )
	{
		if ( GameMaster.Instance.singleGame )
		{
			return this.mAuras != null && this.mAuras[(int)auraType].remain > 0f;
		}
		return this.gameAuras.Contains( auraType );
	}

	public bool delAura( GameAura.Type auraType )
	{
		GameAura aura = this.mAuras[(int)auraType];
		// Returns false for an aura that is not running, so its effect is never undone twice.
		if ( aura.remain <= 0f ) return false;

		aura.remain = 0f;
		this.onAuraDead( aura );
		return true;
	}

	void onAuraStart( GameAura aura )
	{
		switch ( aura.type )
		{
		// Restore is an instant heal with no undo in onAuraDead. The other cases are reversed
		// there.
		case GameAura.Type.Restore:
			this.onHealth( 100f );
			break;
		case GameAura.Type.Powerful:
			// Scale is set to a fixed 1.2 rather than multiplied, and onAuraDead restores it to
			// exactly Vector3.one.
			this.transform.localScale = Vector3.one * 1.2f;
			this.template.damage += 100f;
			break;
		case GameAura.Type.Invincible:
			this.template.armor += 100f;
			GameMaster.Instance.showCharInvincible( this.ply, true );
			break;
		case GameAura.Type.SpeedUp:
			this.template.speed *= 2f;
			break;
		case GameAura.Type.Frozen:
			GameMaster.Instance.showCharFrozen( this.ply, true );
			break;
		}
	}

	void onAuraDead( GameAura aura )
	{
		switch ( aura.type )
		{
		case GameAura.Type.Powerful:
			this.transform.localScale = Vector3.one;
			this.template.damage -= 100f;
			break;
		case GameAura.Type.Invincible:
			this.template.armor -= 100f;
			GameMaster.Instance.showCharInvincible( this.ply, false );
			break;
		case GameAura.Type.SpeedUp:
			this.template.speed /= 2f;
			break;
		case GameAura.Type.Frozen:
			GameMaster.Instance.showCharFrozen( this.ply, false );
			break;
		}
		GameMaster.Instance.onPlayerStatsChanged( this.ply );
	}

	public void onPlayerDead()
	{
		this.dead = true;
		this.onHealthChanged( 0 );
		// The visuals and aura list are cleared before the timers are zeroed here; each running
		// aura's effect is undone as its timer is zeroed.
		this.resetAuraEffect( );

		if ( this.mAuras == null ) return;
		foreach( GameAura aus in this.mAuras )
		{
			// Only running auras are undone, so armor, damage, speed and scale are not reverted
			// for an aura that never started. Caster is cleared for every slot.
			if ( aus.remain > 0 ) this.onAuraDead( aus );
			aus.remain = 0;
			aus.caster = null;
		}
	}
	public void onPlayerGhost()
	{}

	public void onPlayerRespawn()
	{
		// Shows a full bar but leaves template.health, the aura timers and any stat changes they
		// made as they are.
		this.dead = false;
		this.resetAuraEffect( );

		if ( this.hpPlane != null )
		{
			this.hpPlane.rate = 1;
		}
	}

	public void onPlayerDestroy() {}

	public void resetAuraEffect()
	{
		GameMaster.Instance.showCharFrozen( this.ply, false );
		GameMaster.Instance.showCharInvincible( this.ply, false );
		this.gameAuras.Clear( );
	}

	public void resetTransform( Transform body, Transform mainWeapon ) {}

}
