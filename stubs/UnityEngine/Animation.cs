// Unity stand-in: legacy Animation with its named AnimationStates (bookkeeping only, nothing is posed), AnimationClip, TrackedReference, WrapMode, Animator.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class TrackedReference
	{
		public static implicit operator bool(TrackedReference exists)
		{
			return (object)exists != null;
		}
	}

	public class AnimationClip : Object
	{
		// Blank clips stand in for imported ones; they last a second.
		internal float mLength = 1f;

		public AnimationClip()
		{
		}
	}

	public class AnimationState : TrackedReference
	{
		internal string mName;
		internal AnimationClip mClip;
		internal bool mEnabled;
		internal float mWeight;
		internal float mTime;
		internal int mLayer;
		internal WrapMode mWrapMode = WrapMode.Default;

		internal AnimationState Copy()
		{
			return (AnimationState)MemberwiseClone();
		}

		public AnimationClip clip { get { return mClip; } }
		public float length { get { return mClip != null ? mClip.mLength : 0f; } }
		public float time { get { return mTime; } set { mTime = value; } }
		public int layer { get { return mLayer; } set { mLayer = value; } }
		public WrapMode wrapMode { get { return mWrapMode; } set { mWrapMode = value; } }

		// Layers are not blended, so which bones a state animates does not matter.
		public void AddMixingTransform(Transform mix)
		{
		}
	}

	public class Animation : Behaviour
	{
		List<AnimationState> mStates = new List<AnimationState>();

		// Instantiate copies this component with MemberwiseClone (and its list, but not the states in it):
		// the first time a clone touches its states it takes its own copies.
		List<AnimationState> States
		{
			get
			{
				if (InstanceOwners.Owns(this, mStates)) return mStates;
				List<AnimationState> own = new List<AnimationState>(mStates.Count);
				foreach (AnimationState s in mStates) {
					AnimationState c = InstanceOwners.Owns(this, s) ? s : s.Copy();
					InstanceOwners.Claim(this, c);
					own.Add(c);
				}
				InstanceOwners.Claim(this, own);
				mStates = own;
				return mStates;
			}
		}

		// null (false) when there is no state of that name.
		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in States)
					if (s.mName == name) return s;
				return null;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = this[newName];
			if (s == null) {
				s = new AnimationState();
				s.mName = newName;
				InstanceOwners.Claim(this, s);
				States.Add(s);
			}
			s.mClip = clip;
		}

		public bool Play(string animation)
		{
			return PlayState(animation);
		}

		// The fade is not simulated: the state becomes the playing one of its layer at once.
		public void CrossFade(string animation)
		{
			PlayState(animation);
		}

		public void Stop()
		{
			foreach (AnimationState s in States) Rewind(s);
		}

		bool PlayState(string animation)
		{
			AnimationState target = this[animation];
			if (target == null) {
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\n"
					+ "Please attach an animation clip with the name '" + animation + "' to this animation.");
				return false;
			}
			foreach (AnimationState s in States)
				if (!ReferenceEquals(s, target) && s.mLayer == target.mLayer && s.mEnabled) Rewind(s);
			target.mEnabled = true;
			target.mWeight = 1f;
			return true;
		}

		static void Rewind(AnimationState s)
		{
			s.mEnabled = false;
			s.mWeight = 0f;
			s.mTime = 0f;
		}
	}

	// Mecanim parameters only feed the animation graph, which is not simulated.
	public class Animator : Behaviour
	{
		public void SetBool(string name, bool value)
		{
		}
	}
}
