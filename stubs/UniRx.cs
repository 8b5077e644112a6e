// Stand-in for UniRx: a small working replacement with the members the game calls. Timers run on
// game time, looked at once a frame; the Unity triggers carry their object's Update and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UniRx
{
	public struct Unit { public static readonly Unit Default = new Unit(); }

	internal sealed class Subscription : IDisposable
	{
		private Action _dispose;
		public Subscription(Action dispose) { _dispose = dispose; }
		public void Dispose()
		{
			var d = _dispose;
			_dispose = null;
			d?.Invoke();
		}
	}

	internal sealed class Observer<T> : IObserver<T>
	{
		private readonly Action<T> _next;
		private readonly Action _completed;
		public Observer(Action<T> next, Action completed = null) { _next = next; _completed = completed; }
		public void OnNext(T value) => _next(value);
		public void OnCompleted() => _completed?.Invoke();
		/// <summary>
		/// Errors are only logged here, whereas UniRx's Subscribe with just an onNext handler
		/// rethrows them.
		/// </summary>
		public void OnError(Exception error) => Debug.LogException(error);
	}

	internal sealed class AnonymousObservable<T> : IObservable<T>
	{
		private readonly Func<IObserver<T>, IDisposable> _subscribe;
		public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { _subscribe = subscribe; }
		public IDisposable Subscribe(IObserver<T> observer) => _subscribe(observer);
	}

	public sealed class Subject<T> : IObservable<T>, IObserver<T>
	{
		private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();
		public void OnNext(T value) => _observers.ToList().ForEach(o => o.OnNext(value));
		/// <summary>
		/// The observers are kept and later values still reach them, while a UniRx Subject stops
		/// after OnCompleted and completes any later subscriber at once.
		/// </summary>
		public void OnCompleted() => _observers.ToList().ForEach(o => o.OnCompleted());
		public void OnError(Exception error) => _observers.ToList().ForEach(o => o.OnError(error));
		public IDisposable Subscribe(IObserver<T> observer)
		{
			_observers.Add(observer);
			return new Subscription(() => _observers.Remove(observer));
		}
	}

	/// <summary>Holds subscriptions; Clear disposes them all.</summary>
	public sealed class CompositeDisposable
	{
		private readonly List<IDisposable> _items = new List<IDisposable>();
		public void Add(IDisposable item) => _items.Add(item);
		public void Clear()
		{
			_items.ForEach(item => item.Dispose());
			_items.Clear();
		}
	}

	/// <summary>Work looked at once a frame, after Update; a task that returns false is done.</summary>
	internal static class FrameClock
	{
		private static List<Func<bool>> _tasks = new List<Func<bool>>();
		static FrameClock() { Engine.Tick += Run; }
		internal static void Reset() => _tasks.Clear();
		internal static IDisposable Add(Func<bool> task)
		{
			bool live = true;
			_tasks.Add(() => live && task());
			return new Subscription(() => live = false);
		}
		private static void Run()
		{
			var tasks = _tasks;
			_tasks = new List<Func<bool>>();
			var kept = tasks.Where(t => { bool more = false; return Engine.Guard(() => more = t()) && more; }).ToList();
			kept.AddRange(_tasks);
			_tasks = kept;
		}
	}

	public static class Observable
	{
		/// <summary>Fires once after dueTime of game time, then completes.</summary>
		public static IObservable<long> Timer(TimeSpan dueTime) => new AnonymousObservable<long>(observer =>
		{
			float start = Time.time;
			return FrameClock.Add(() =>
			{
				if (Time.time - start < (float)dueTime.TotalSeconds) return true;
				observer.OnNext(0);
				observer.OnCompleted();
				return false;
			});
		});

		/// <summary>Subscribes again each time the source completes, until stop says so.</summary>
		private static IObservable<T> Repeat<T>(IObservable<T> source, Func<bool> stop) => new AnonymousObservable<T>(observer =>
		{
			IDisposable current = null, watch = null;
			bool disposed = false;
			void Start()
			{
				if (disposed || stop()) return;
				current = source.Subscribe(new Observer<T>(observer.OnNext, () => { if (!disposed) Start(); }));
			}
			watch = FrameClock.Add(() =>
			{
				if (disposed) return false;
				if (!stop()) return true;
				current?.Dispose();
				observer.OnCompleted();
				return false;
			});
			Start();
			return new Subscription(() => { disposed = true; current?.Dispose(); watch.Dispose(); });
		});

		public static IObservable<T> RepeatSafe<T>(this IObservable<T> source) => Repeat(source, () => false);
		public static IObservable<T> RepeatUntilDestroy<T>(this IObservable<T> source, Component target) => Repeat(source, () => target == null);
		public static IObservable<T> RepeatUntilDestroy<T>(this IObservable<T> source, GameObject target) => Repeat(source, () => target == null);
		public static IObservable<T> RepeatUntilDisable<T>(this IObservable<T> source, Behaviour target) =>
			Repeat(source, () => target == null || !target.enabled || !target.gameObject.activeInHierarchy);

		public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) =>
			new AnonymousObservable<T>(observer => source.Subscribe(new Observer<T>(x => { if (predicate(x)) observer.OnNext(x); }, observer.OnCompleted)));

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => source.Subscribe(new Observer<T>(onNext));

		public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
		{
			container.Add(disposable);
			return disposable;
		}

		/// <summary>Gives the current value, then each change, looked at once a frame while source lives.</summary>
		public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> property) where TSource : class =>
			new AnonymousObservable<TProperty>(observer =>
			{
				var last = property(source);
				observer.OnNext(last);
				return FrameClock.Add(() =>
				{
					// Once the source is destroyed this only stops looking, while UniRx's version
					// sends OnCompleted to the observer.
					if (source is UnityEngine.Object o && o == null) return false;
					var value = property(source);
					if (!EqualityComparer<TProperty>.Default.Equals(value, last)) observer.OnNext(last = value);
					return true;
				});
			});

		public static IObservable<bool> OnValueChangedAsObservable(this Toggle toggle) => new AnonymousObservable<bool>(observer =>
		{
			observer.OnNext(toggle.isOn);
			Action<bool> call = observer.OnNext;
			toggle.onValueChanged.AddListener(call);
			return new Subscription(() => toggle.onValueChanged.RemoveListener(call));
		});
	}
}

namespace UniRx.Triggers
{
	public class ObservableUpdateTrigger : MonoBehaviour
	{
		internal readonly Subject<Unit> OnUpdate = new Subject<Unit>();
		/// <summary>
		/// This subject never completes, whereas UniRx's update trigger sends OnCompleted when its
		/// object is destroyed.
		/// </summary>
		private void Update() => OnUpdate.OnNext(Unit.Default);
	}

	public class ObservableTrigger2DTrigger : MonoBehaviour
	{
		internal readonly Subject<Collider2D> Enter = new Subject<Collider2D>(), Stay = new Subject<Collider2D>(), Exit = new Subject<Collider2D>();
		private void OnTriggerEnter2D(Collider2D other) => Enter.OnNext(other);
		private void OnTriggerStay2D(Collider2D other) => Stay.OnNext(other);
		private void OnTriggerExit2D(Collider2D other) => Exit.OnNext(other);
	}

	public static class ObservableTriggerExtensions
	{
		private static T Trigger<T>(Component component) where T : Component =>
			component.GetComponent<T>() ?? component.gameObject.AddComponent<T>();

		public static IObservable<Unit> UpdateAsObservable(this Component component) => Trigger<ObservableUpdateTrigger>(component).OnUpdate;
		public static IObservable<Collider2D> OnTriggerEnter2DAsObservable(this Component component) => Trigger<ObservableTrigger2DTrigger>(component).Enter;
		public static IObservable<Collider2D> OnTriggerStay2DAsObservable(this Component component) => Trigger<ObservableTrigger2DTrigger>(component).Stay;
		public static IObservable<Collider2D> OnTriggerExit2DAsObservable(this Component component) => Trigger<ObservableTrigger2DTrigger>(component).Exit;
	}
}
