/*
 * A timed status effect with a type, remaining seconds, a debuff flag and the caster's transform.
 * update counts remain down by frame time and calls callback on the frame it reaches zero.
 */
using System;
using UnityEngine;

public class GameAura {

    public delegate void callbackOnDead(GameAura buff);
    
    public enum Type
    {
        Invalid = -1,
        Empty = 0,       // 无状态
        Restore = 1,     // 恢复
        Powerful = 2,    // 护盾
        Invincible = 3,  // 无敌
        MySilver = 4,
        MyGold = 5,
        SpeedUp = 8,     // 加速
        Shotx3 = 11,     // 三连发
        Stealth = 12,    // 隐身
        Bullet = 13,     // 子弹时间
        Frozen = 14,     // 冰冻

        Max = 15
    };

    public Type type;
    public float remain;
    public bool debuffer;

    public Transform caster;

    public callbackOnDead callback;

    //内部计时器
    protected float mTimer;

    public GameAura()
    {
        type = Type.Empty;
        remain = 0;
        debuffer = false;

        caster = null;
        callback = null;
        mTimer = 0;
    }

    public GameAura(Type t, float l, Transform c, bool d)
    {
        type = t;
        remain = l;
        debuffer = d;

        caster = c;
        callback = null;
        mTimer = 0;
    }

    public void update()
    {
        // Empty or expired auras return at once, so callback fires once per expiry. Raising remain
        // restarts the countdown: 0.5 s with 0.2 s frames expires on the third update.
        if (remain <= 0 || type == Type.Empty)
        {
            return;
        }

        remain -= Time.deltaTime;

        if (remain <= 0)
        {
            if (callback != null)
            {
                callback(this);
            }

            return;
        }
    }

}
