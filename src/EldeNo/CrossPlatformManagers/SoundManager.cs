using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EldeNo.CrossPlatformManagers
{
	public static class SoundManager
	{
		public enum AvailableSounds
		{
			Beep1, Beep2, Beep3, Beep4, Beep6, 
			Failure1, Failure2, Failure3, Failure4, 
			Success1, Success2, Success3
		}

		private class SoundFile
		{
			/// <summary>
			/// Single throws unless exactly one resource name ends with the given name.
			/// </summary>
			public string GetFileName(string fileName)
			{
				return
					GetType()
					.Assembly
					.GetManifestResourceNames().Single(str => str.EndsWith(fileName));
			}

			public Stream GetStream(string fileName)
			{
				// Resources carry a namespace prefix, so the name is matched by suffix.
				var fileNameWithNamespace = GetType()
					.Assembly
					.GetManifestResourceNames().Single(str => str.EndsWith(fileName));
				return GetType().Assembly.GetManifestResourceStream(fileNameWithNamespace);
			}
		}

		// async-wrapper so the code can differ between platforms
		public static void Play(AvailableSounds soundName, bool waitForFinishedPlaying)
		{
			// Without waiting, the task runs unobserved and its exceptions are not seen by the
			// caller.
			var task = PlayAsync(soundName);
			// if waitForFinishedPlaying == false a 2nd parallel-called sound may appear more often played after dismissing looping
			if (waitForFinishedPlaying) task.Wait();
		}

		private static async Task<bool> PlayAsync(AvailableSounds soundName)
		{
			var tcs = new TaskCompletionSource<bool>();
			// Completes the task once playback ends; a second signal is ignored instead of
			// throwing.
			Action playbackEnded = () =>
			{
				try
				{
					tcs.SetResult(true);
				}
				catch (Exception)
				{
					// no return as sound is not mandatory
				}
			};
			await Brararia.AndroidApp.PlatformRequests.SoundHandling.Play(
				new SoundFile().GetStream($"{soundName}.mp3"),
				playbackEnded
				 ).ConfigureAwait(false);
			// If the platform never signals the end, this await never completes.
			return await tcs.Task.ConfigureAwait(false);
		}
	}
}
