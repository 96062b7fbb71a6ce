/*
 * Maps the character's AnimationPlayer setter calls onto bool parameters of the Animator on the
 * same GameObject. Awake fetches that Animator, so any setter called before Awake runs has no
 * Animator to write to.
 */
using UnityEngine;

/// <summary>
/// キャラ全般の動作制御を行うクラスです。
/// </summary>
public class CharAnimPlayer : AnimationPlayer
{
    // 下半身タイプ
    public enum DownState
    {
        none,
        stop,
        run,
        jump,
    }
    // 上半身タイプ
    public enum UpState
    {
        none,
        idle,
        aim,
        skill0,
        skill1,
        skill2,
        /// <summary>
        /// hurt is fixed at 10, so values 6 to 9 are unassigned.
        /// </summary>
        hurt = 10
    }

    // Animatorアタッチ
    private Animator mAnimator;

    //------------------------
    // 初期化
    //------------------------
    private void Awake()
    {
        mAnimator = GetComponent<Animator>();
    }

    //----------------
    // Setter
    //----------------
    public override void setPrefix(string str)
    {
        // Only the exact string "k" sets prefix.k to true; any other string clears it, and a null
        // string throws.
        mAnimator.SetBool("prefix.k", str.Equals("k"));
    }
    public override void setAnimStop(bool stop)
    {
    }
    public override void setRun()
    {
        mAnimator.SetBool("run", true);
    }
    public override void setJump()
    {

    }
    public override void setStop()
    {
        mAnimator.SetBool("run", false);
    }
    public override void setDeath1()
    {
        // Both death setters write the same "death" bool.
        mAnimator.SetBool("death", true);
    }
    public override void setDeath2()
    {
        mAnimator.SetBool("death", true);
    }

    public override void setAim()
    {
        // Aim and shoot toggle the same "shot" bool.
        mAnimator.SetBool("shot", false);
    }
    public override void setShoot()
    {
        mAnimator.SetBool("shot", true);
    }
}
