// Stand-in for the Unity engine API: coroutines and the yield instructions they wait on.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction { }

	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// isDone is always true in this stub, so a yielded operation holds its coroutine only
		/// until the next frame, while Unity's reports whether the operation has finished.
		/// </summary>
		public virtual bool isDone => true;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting => Time.realtimeSinceStartup < until;
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal object wait;
		internal int frame;
		internal float until;
		internal bool done;

		// Runs to the next yield; a finished nested coroutine lets it go on at once.
		internal void Resume()
		{
			while (!done)
			{
				object y;
				try
				{
					if (!routine.MoveNext()) { Finish(); return; }
					y = routine.Current;
				}
				catch (Exception e) { Debug.LogException(e); Finish(); return; }
				if (done) return;
				if (y is IEnumerator nested) y = owner.StartCoroutine(nested);
				wait = y;
				frame = Time.frameCount;
				if (y is WaitForSeconds w) until = Time.time + w.seconds;
				if (!(y is Coroutine c) || !c.done) return;
			}
		}

		internal bool Ready(bool endOfFrame) => wait switch
		{
			WaitForEndOfFrame => endOfFrame,
			Coroutine => false,
			_ when endOfFrame || frame >= Time.frameCount => false,
			WaitForSeconds => Time.time >= until,
			CustomYieldInstruction y => !y.keepWaiting,
			AsyncOperation op => op.isDone,
			_ => true,
		};

		internal void Stop()
		{
			done = true;
			FrameLoop.coroutines.Remove(this);
		}

		void Finish()
		{
			Stop();
			foreach (var c in FrameLoop.coroutines.ToArray())
				if (c.wait == this && !c.done) c.Resume();
		}
	}
}
