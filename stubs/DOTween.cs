// Stand-in for DOTween: a small working replacement with the tweens the game calls. Tweens take their
// start values when they start and advance each frame on unscaled time.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	/// <summary>
	/// Only three eases exist here; DOTween itself defines many more, such as OutQuad.
	/// </summary>
	public enum Ease { Linear, InOutBack, InQuart }
	public enum LoopType { Restart, Yoyo, Incremental }
	public enum PathType { Linear }
	public enum PathMode { TopDown2D }
	public enum RotateMode { FastBeyond360 }

	public abstract class Tween
	{
		internal object Target;
		internal float Duration, Elapsed;
		internal int Loops = 1;
		internal LoopType LoopType;
		internal Ease Ease = Ease.Linear;
		internal bool SpeedBased, Started, Paused, Killed, Completed;
		internal Sequence Parent;
		internal Action OnStartAction, OnCompleteAction;

		protected Tween() { DOTween.Active.Add(this); }

		/// <summary>Takes the start values; a speed-based tween returns its length in units or degrees.</summary>
		protected abstract float Setup();
		/// <summary>Sets the target at f: 0 the start, 1 the end, past 1 on incremental loops.</summary>
		protected abstract void Apply(float f);

		internal float Length => Loops < 0 ? float.PositiveInfinity : Duration * Loops;

		internal void Begin()
		{
			if (Started) return;
			Started = true;
			float length = Setup();
			if (SpeedBased) Duration = length / Duration;
			OnStartAction?.Invoke();
		}

		/// <summary>Moves to time t of the whole tween, loops included.</summary>
		internal void Goto(float t)
		{
			Begin();
			Elapsed = Math.Min(t, Length);
			int loop = Duration <= 0 ? Math.Max(Loops - 1, 0) : (int)Math.Floor(Elapsed / Duration);
			float p = Duration <= 0 ? 1 : (Elapsed - loop * Duration) / Duration;
			if (Loops >= 0 && loop >= Loops) { loop = Loops - 1; p = 1; }
			float eased = DOTween.Evaluate(Ease, p);
			Apply(LoopType == LoopType.Incremental ? loop + eased : LoopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - eased : eased);
			if (Elapsed >= Length && !Completed)
			{
				Completed = true;
				OnCompleteAction?.Invoke();
			}
		}

		internal void Advance(float dt)
		{
			if (Paused || Killed || Completed) return;
			Goto(Started ? Elapsed + dt : 0);
		}
	}

	/// <summary>A tween of one value between start values taken on start and an end.</summary>
	public sealed class Tweener : Tween
	{
		private readonly Func<(Action<float> apply, float length)> _setup;
		private Action<float> _apply;
		internal Tweener(object target, float duration, Func<(Action<float>, float)> setup)
		{
			Target = target;
			Duration = duration;
			_setup = setup;
		}
		protected override float Setup()
		{
			var (apply, length) = _setup();
			_apply = apply;
			return length;
		}
		protected override void Apply(float f) => _apply(f);
	}

	public sealed class Sequence : Tween
	{
		private readonly List<Tween> _tweens = new List<Tween>();
		internal Sequence() { }
		public Sequence Append(Tween tween)
		{
			tween.Parent = this;
			DOTween.Active.Remove(tween);
			_tweens.Add(tween);
			Duration += tween.Length;
			return this;
		}
		protected override float Setup() => Duration;
		protected override void Apply(float f)
		{
			float t = f * Duration, offset = 0;
			foreach (var tween in _tweens)
			{
				if (t < offset) break;
				tween.Completed = tween.Completed && t >= offset + tween.Length;
				if (!tween.Completed) tween.Goto(t - offset);
				offset += tween.Length;
			}
		}
	}

	public static class DOTween
	{
		internal static List<Tween> Active = new List<Tween>();
		private static bool _hooked;

		internal static void Reset()
		{
			Active.Clear();
			if (_hooked) return;
			_hooked = true;
			Engine.Tick += Update;
		}

		private static void Update()
		{
			foreach (var tween in Active.ToList())
			{
				if (tween.Target is UnityEngine.Object o && o == null) tween.Killed = true;
				// Every tween moves on unscaled time here, while DOTween uses scaled time unless
				// SetUpdate asks for independent time.
				if (!Engine.Guard(() => tween.Advance(Time.unscaledDeltaTime))) tween.Killed = true;
			}
			Active.RemoveAll(t => t.Killed || t.Completed);
		}

		internal static float Evaluate(Ease ease, float p)
		{
			switch (ease)
			{
				case Ease.InQuart: return p * p * p * p;
				case Ease.InOutBack:
					const float s = 1.70158f * 1.525f;
					return p < 0.5f
						? (float)(Math.Pow(2 * p, 2) * ((s + 1) * 2 * p - s)) / 2
						: (float)(Math.Pow(2 * p - 2, 2) * ((s + 1) * (p * 2 - 2) + s) + 2) / 2;
				default: return p;
			}
		}

		public static Sequence Sequence() => new Sequence();
	}

	public static class TweenExtensions
	{
		public static T SetEase<T>(this T tween, Ease ease) where T : Tween { tween.Ease = ease; return tween; }
		public static T SetSpeedBased<T>(this T tween, bool isSpeedBased = true) where T : Tween { tween.SpeedBased = isSpeedBased; return tween; }
		/// <summary>
		/// The flag is ignored and nothing is recycled, whereas DOTween uses it to decide whether
		/// the tween is reused after it is killed.
		/// </summary>
		public static T SetRecyclable<T>(this T tween, bool recyclable) where T : Tween => tween;
		public static T SetLoops<T>(this T tween, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			tween.Loops = loops;
			tween.LoopType = loopType;
			return tween;
		}
		public static T OnStart<T>(this T tween, Action action) where T : Tween { tween.OnStartAction = action; return tween; }
		public static T OnComplete<T>(this T tween, Action action) where T : Tween { tween.OnCompleteAction = action; return tween; }
		public static T Play<T>(this T tween) where T : Tween { tween.Paused = false; return tween; }
		public static T Pause<T>(this T tween) where T : Tween { tween.Paused = true; return tween; }
		public static void Kill(this Tween tween, bool complete = false)
		{
			if (tween == null || tween.Killed) return;
			if (complete && !tween.Completed) tween.Goto(tween.Length);
			tween.Killed = true;
		}
		public static bool IsPlaying(this Tween tween) => tween != null && !tween.Paused && !tween.Killed && !tween.Completed;
	}

	public static class ShortcutExtensions
	{
		private static Tweener To(object target, float duration, Func<(Action<float>, float)> setup) => new Tweener(target, duration, setup);

		private static Tweener Move(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration) => To(target, duration, () =>
		{
			var start = get();
			return (f => set(Vector3.LerpUnclamped(start, end, f)), Vector3.Distance(start, end));
		});

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
			Move(target, () => target.position, v => target.position = v, endValue, duration);
		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
			Move(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
			Move(target, () => target.localScale, v => target.localScale = v, endValue, duration);

		/// <summary>Adds its share of byValue each frame, so it blends with other tweens of the target.</summary>
		public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration) => To(target, duration, () =>
		{
			float done = 0;
			return (f => { target.position += byValue * (f - done); done = f; }, byValue.magnitude);
		});

		public static Tweener DOBlendableLocalRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode) => To(target, duration, () =>
		{
			float done = 0;
			// Only the z part of byValue is turned and mode is ignored, while DOTween rotates by
			// all three axes.
			return (f => { target.localRotation = target.localRotation * Quaternion.Euler(0, 0, byValue.z * (f - done)); done = f; }, Math.Abs(byValue.z));
		});

		/// <summary>A straight-line path from the position on start through each point.</summary>
		public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode) => To(target, duration, () =>
		{
			var points = new[] { target.position }.Concat(path).ToList();
			var lengths = points.Zip(points.Skip(1), Vector3.Distance).ToList();
			float total = lengths.Sum();
			return (f =>
			{
				float d = Mathf.Clamp01(f) * total;
				int i = 0;
				while (i < lengths.Count - 1 && d > lengths[i]) d -= lengths[i++];
				target.position = lengths.Count == 0 ? points[0] : Vector3.Lerp(points[i], points[i + 1], lengths[i] > 0 ? d / lengths[i] : 1);
			}, total);
		});

		public static Tweener DOColor(this Image target, Color endValue, float duration) => To(target, duration, () =>
		{
			var start = target.color;
			return (f => target.color = Color.Lerp(start, endValue, f), 0);
		});

		public static int DOKill(this Component target, bool complete = false)
		{
			var tweens = DOTween.Active.Where(t => ReferenceEquals(t.Target, target) && !t.Killed).ToList();
			tweens.ForEach(t => t.Kill(complete));
			return tweens.Count;
		}
	}
}
