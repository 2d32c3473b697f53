/*
 * Plays a packaged asset through Android's MediaPlayer and returns a task that yields true when
 * playback completes or false on a player error.
 */
using System;
using Obbezo.WM.Dependency;
using Android.Media;
using Android.App;
using System.Threading.Tasks;

namespace Obbezo.WM.Droid.Dependencies
{
    public class AudioService : IAudio
    {
        public async Task<bool> PlayAudioFile(string fileName)
        {
            var tcs = new TaskCompletionSource<bool>();

            var player = new MediaPlayer();
            var fd = Application.Context.Assets.OpenFd(fileName);

            player.Prepared += (s, e) =>
            {
                player.Start();
            };

            player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
            fd.Close();
            player.Prepare();

            player.Completion += (s1, e1) =>
            {
                tcs.TrySetResult(true);
            };

            player.Error += (s1, e1) =>
            {
                tcs.TrySetResult(false);
            };

            // The first of Completion or Error settles the task, since TrySetResult ignores later
            // calls; the player is released only after that.
            var success = await tcs.Task;
            player.Release();

            return success;
        }
    }
}
