// Stand-in for the engine's UnityEngine.MonoBehaviour (the engine is not rebuilt): a plain class made
// with new. Its coroutines are stepped on one engine-loop thread, one step a frame; a yielded WWW holds
// its coroutine until its transfer is done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine {
	public class MonoBehaviour {
		static readonly List<IEnumerator> coroutines = new List<IEnumerator>();
		static Thread engineLoop;

		public void StartCoroutine(IEnumerator routine) {
			lock(coroutines) {
				coroutines.Add(routine);
				if(engineLoop == null) {
					engineLoop = new Thread(runFrames) { IsBackground = true, Name = "Engine loop" };
					engineLoop.Start();
				}
			}
		}

		static void runFrames() {
			while(true) {
				IEnumerator[] frame;
				lock(coroutines) {
					frame = coroutines.ToArray();
				}
				foreach(var routine in frame) {
					var transfer = routine.Current as WWW;
					if(transfer != null && !transfer.isDone) {
						continue;
					}
					bool running;
					try {
						running = routine.MoveNext();
					} catch(Exception e) {
						Debug.LogError(e);
						running = false;
					}
					if(!running) {
						lock(coroutines) {
							coroutines.Remove(routine);
						}
					}
				}
				Thread.Sleep(10);
			}
		}
	}
}
