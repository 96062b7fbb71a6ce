/*
 * Drives a biped character's Animation as two independent halves, so the torso can aim or shoot
 * while the legs run. A lower state (stop, run, jump) plays on layer 0. An upper state (idle, aim,
 * shoot, throw, hurt) plays on layer 1 through clips masked to the spine and its children. Awake
 * makes sure every clip name used later exists, copying idle or kidle where a model lacks one. The
 * setters change a state and replay it through setAnimationImpl; one-shot upper clips return to
 * aim through timed Invoke callbacks, and the death methods freeze state until setIdle clears it.
 */
using UnityEngine;

public class HumanAnimPlayer : AnimationPlayer
{
    /// <summary>
    /// Lower-body state; none is used after a death and plays nothing.
    /// </summary>
    public enum DownState
    {
        none,
        stop,
        run,
        jump,
    }

    /// <summary>
    /// Upper-body state. setAnimationImpl matches these values case by case, so a new value needs
    /// its own case there.
    /// </summary>
    public enum UpState
    {
        none,
        idle,
        aim,
        skill0,
        skill1,
        skill2,
        hurt = 10,
    }

    /// <summary>
    /// Put in front of the idle, aim and shot upper clip names and the idle clip in setIdle; with
    /// "k", for example, the aim state plays "kaim_up".
    /// </summary>
    private string mPrefix = string.Empty;

    /// <summary>
    /// mDead blocks almost every setter until setIdle runs; mFeignDead blocks only setHurt and the
    /// two end callbacks.
    /// </summary>
    private bool mDead;
    private bool mFeignDead;

    private UpState mUpState = UpState.idle;
    private DownState mDownState = DownState.stop;

    private Animation mAnimation;

    void Awake()
    {
        neck = transform.Find("Bip01/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 Neck");
        mAnimation = GetComponent<Animation>();
        // Mixing transform for the _up clips: only this bone and its children are animated by
        // them, which leaves the legs to layer 0.
        Transform upTransform = transform.Find("Bip01/Bip01 Spine");

        // Missing base clips are copied from idle (or from kidle for the k variants) first,
        // because the _up blocks below copy from them and later lookups by name need them to
        // exist.
        if (!mAnimation["hurt"]) mAnimation.AddClip(mAnimation["idle"].clip, "hurt");
        if (!mAnimation["shot"]) mAnimation.AddClip(mAnimation["idle"].clip, "shot");
        if (!mAnimation["kshot"]) mAnimation.AddClip(mAnimation["kidle"].clip, "kshot");

        if (!mAnimation["aim"]) mAnimation.AddClip(mAnimation["idle"].clip, "aim");
        if (!mAnimation["kaim"]) mAnimation.AddClip(mAnimation["kidle"].clip, "kaim");

        if (!mAnimation["run"]) mAnimation.AddClip(mAnimation["idle"].clip, "run");
        if (!mAnimation["jump"]) mAnimation.AddClip(mAnimation["idle"].clip, "jump");
        if (!mAnimation["throw"]) mAnimation.AddClip(mAnimation["idle"].clip, "throw");

        // Each _up copy is masked to the upper body and placed on layer 1 so it overrides layer 0
        // there. Throw and hurt play once, aim holds its last frame, and shot and idle loop.
        if (mAnimation["throw"])
        {
            mAnimation.AddClip(mAnimation["throw"].clip, "throw_up");
            mAnimation["throw_up"].AddMixingTransform(upTransform);
            mAnimation["throw_up"].wrapMode = WrapMode.Once;
            mAnimation["throw_up"].layer = 1;
        }

        if (mAnimation["hurt"])
        {
            mAnimation.AddClip(mAnimation["hurt"].clip, "hurt_up");
            mAnimation["hurt_up"].AddMixingTransform(upTransform);
            mAnimation["hurt_up"].wrapMode = WrapMode.Once;
            mAnimation["hurt_up"].layer = 1;
        }

        if (mAnimation["shot"])
        {
            mAnimation.AddClip(mAnimation["shot"].clip, "shot_up");
            mAnimation["shot_up"].AddMixingTransform(upTransform);
            mAnimation["shot_up"].wrapMode = WrapMode.Loop;
            mAnimation["shot_up"].layer = 1;
        }

        if (mAnimation["aim"])
        {
            mAnimation.AddClip(mAnimation["aim"].clip, "aim_up");
            mAnimation["aim_up"].AddMixingTransform(upTransform);
            mAnimation["aim_up"].wrapMode = WrapMode.ClampForever;
            mAnimation["aim_up"].layer = 1;
        }

        if (mAnimation["kaim"])
        {
            mAnimation.AddClip(mAnimation["kaim"].clip, "kaim_up");
            mAnimation["kaim_up"].AddMixingTransform(upTransform);
            mAnimation["kaim_up"].wrapMode = WrapMode.ClampForever;
            mAnimation["kaim_up"].layer = 1;
        }

        if (mAnimation["idle"])
        {
            mAnimation.AddClip(mAnimation["idle"].clip, "idle_up");
            mAnimation["idle_up"].AddMixingTransform(upTransform);
            mAnimation["idle_up"].wrapMode = WrapMode.Loop;
            mAnimation["idle_up"].layer = 1;
        }

        if (mAnimation["kshot"])
        {
            mAnimation.AddClip(mAnimation["kshot"].clip, "kshot_up");
            mAnimation["kshot_up"].AddMixingTransform(upTransform);
            mAnimation["kshot_up"].wrapMode = WrapMode.Loop;
            mAnimation["kshot_up"].layer = 1;
        }

        if (mAnimation["kidle"])
        {
            mAnimation.AddClip(mAnimation["kidle"].clip, "kidle_up");
            mAnimation["kidle_up"].AddMixingTransform(upTransform);
            mAnimation["kidle_up"].wrapMode = WrapMode.Loop;
            mAnimation["kidle_up"].layer = 1;
        }

        // These fallbacks add any masked clip that is still missing, so every _up name the setters
        // use resolves.
        if (mAnimation["kidle"] && !mAnimation["kaim_up"])
        {
            mAnimation.AddClip(mAnimation["kidle"].clip, "kaim_up");
            mAnimation["kaim_up"].AddMixingTransform(upTransform);
            mAnimation["kaim_up"].wrapMode = WrapMode.ClampForever;
            mAnimation["kaim_up"].layer = 1;
        }

        if (!mAnimation["hurt_up"])
        {
            mAnimation.AddClip(mAnimation["idle"].clip, "hurt_up");
            mAnimation["hurt_up"].AddMixingTransform(upTransform);
            mAnimation["hurt_up"].wrapMode = WrapMode.Once;
            mAnimation["hurt_up"].layer = 1;
        }

        if (!mAnimation["aim_up"])
        {
            mAnimation.AddClip(mAnimation["idle"].clip, "aim_up");
            mAnimation["aim_up"].AddMixingTransform(upTransform);
            mAnimation["aim_up"].wrapMode = WrapMode.ClampForever;
            mAnimation["aim_up"].layer = 1;
        }

        if (!mAnimation["kaim_up"])
        {
            mAnimation.AddClip(mAnimation["kidle"].clip, "kaim_up");
            mAnimation["kaim_up"].AddMixingTransform(upTransform);
            mAnimation["kaim_up"].wrapMode = WrapMode.ClampForever;
            mAnimation["kaim_up"].layer = 1;
        }
    }

    /// <summary>
    /// Runs hurt_up's length after setHurt. If the upper state has changed in the meantime or the
    /// character has died, it does nothing.
    /// </summary>
    void hurtEndImpl()
    {
        if (mUpState != UpState.hurt || mDead || mFeignDead) return;
        mUpState = UpState.aim;
        setAnimationImpl();
    }

    /// <summary>
    /// Follows the same pattern as hurtEndImpl, for the throw started by setThrow.
    /// </summary>
    void throwEndImpl()
    {
        if (mUpState != UpState.skill1 || mDead || mFeignDead) return;
        mUpState = UpState.aim;
        setAnimationImpl();
    }

    /// <summary>
    /// Reapplies both layers from the current states. A state with no case, such as none, leaves
    /// that layer unchanged.
    /// </summary>
    void setAnimationImpl()
    {
        switch (mDownState)
        {
            case DownState.stop:
                mAnimation.CrossFade("idle");
                break;
            case DownState.run:
                mAnimation.CrossFade("run");
                break;
            // Jump is played at once instead of cross-faded.
            case DownState.jump:
                mAnimation.Play("jump");
                break;
        }
        switch (mUpState)
        {
            case UpState.idle:
                mAnimation.CrossFade(mPrefix + "idle_up");
                break;
            case UpState.aim:
                mAnimation.CrossFade(mPrefix + "aim_up");
                break;
            case UpState.skill0:
                string shotstr = mPrefix+ "shot_up";
                // Restarts the shot clip at 0.1 seconds on every shoot.
                mAnimation[shotstr].time = 0.1f;
                mAnimation.Play(shotstr);
                break;
            case UpState.skill1:
                // The throw and hurt clips take no prefix.
                mAnimation.CrossFade("throw_up");
                break;

            case UpState.hurt:
                mAnimation.CrossFade("hurt_up");
                break;
        }
    }

    /// <summary>
    /// While dead, the prefix is only stored and takes effect on a later state change.
    /// </summary>
    public override void setPrefix(string str)
    {
        mPrefix = str;
        if (mDead) return;
        setAnimationImpl();
    }

    public override void setRun()
    {
        // Only the lower layer changes, so the upper clip keeps playing.
        if (mDownState == DownState.run || mDead) return;
        mDownState = DownState.run;
        mAnimation.CrossFade("run");
    }

    public override void setJump()
    {
        if (mDownState == DownState.jump || mDead) return;
        mDownState = DownState.jump;
        // Rewinds the clip so each jump starts from its first frame.
        mAnimation["jump"].time = 0;
        mAnimation.Play("jump");
    }

    public override void setStop()
    {
        // A jump is not ended here; it ends only through setRun, setIdle or a death method.
        if (mDownState == DownState.stop || mDead || mDownState == DownState.jump) return;
        mDownState = DownState.stop;
        mAnimation.CrossFade("idle");
    }

    public override void setAim()
    {
        if (mUpState == UpState.aim || mDead) return;
        mUpState = UpState.aim;
        setAnimationImpl();
    }

    public override void setShoot()
    {
        if (mUpState == UpState.skill0 || mDead) return;
        mUpState = UpState.skill0;
        setAnimationImpl();
    }

    public override void setThrow()
    {
        if (mUpState == UpState.skill1 || mDead) return;
        mUpState = UpState.skill1;
        setAnimationImpl();

        // throwEndImpl runs after one play of throw_up, whose wrap mode is Once.
        Invoke("throwEndImpl", mAnimation["throw_up"].length);
    }

    public override void setHurt()
    {
        if (mUpState == UpState.hurt || mDead || mFeignDead) return;
        mUpState = UpState.hurt;
        setAnimationImpl();

        Invoke("hurtEndImpl", mAnimation["hurt_up"].length);
    }

    /// <summary>
    /// The only method that clears both death flags. It resets both states but cross-fades only the
    /// whole-body idle clip.
    /// </summary>
    public override void setIdle()
    {
        mDead = false;
        mFeignDead = false;
        mUpState = UpState.idle;
        mDownState = DownState.stop;
        mAnimation.CrossFade(mPrefix + "idle");
    }

    public override void setFeignDeath()
    {
        // mDead stays false, so setters that check only mDead still change state.
        mFeignDead = true;
        mUpState = UpState.none;
        mDownState = DownState.none;
        mAnimation.Stop();
        mAnimation["die2"].time = 0;
        mAnimation.Play("die2");
    }

    public override void setDeath()
    {
        mDead = true;
        mUpState = UpState.none;
        mDownState = DownState.none;

        mAnimation.Stop();
        // Starts die1 two seconds into the clip, whereas setDeath1 plays it from the start.
        mAnimation["die1"].time =2;
        mAnimation.Play("die1");
    }

    public override void setDeath1()
    {
        mDead = true;
        mUpState = UpState.none;
        mDownState = DownState.none;
        mAnimation.Stop();
        mAnimation["die1"].time =0;
        mAnimation.Play("die1");
    }

    public override void setDeath2()
    {
        mDead = true;
        mUpState = UpState.none;
        mDownState = DownState.none;
        mAnimation.Stop();
        mAnimation["die2"].time = 0;
        mAnimation.Play("die2");
    }

    public override void setAnimStop(bool stop)
    {
        // Disabling the component freezes the current pose; no state changes.
        mAnimation.enabled = !stop;
    }
}
