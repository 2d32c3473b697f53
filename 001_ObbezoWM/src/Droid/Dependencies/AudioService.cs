/*
 * Plays an asset file through a new MediaPlayer and returns a task that finishes with true when
 * playback completes or false when the player reports an error. The player is released only after
 * one of those two results arrives.
 */
using Android.Content.Res;
using Android.Media;
using Obbezo.WM.Dependency;

namespace Obbezo.WM.Droid.Dependencies
{
    public class AudioService : IAudio
    {
        public AudioService() { }

        public async Task<bool> PlayAudioFile(string fileName)
        {
            var taskCompletion = new TaskCompletionSource<bool>();
           
            var player = new MediaPlayer();
            AssetFileDescriptor fd = Android.App.Application.Context.Assets.OpenFd(fileName);
            player.Prepared += (s, e) =>
            {
                player.Start();
            };
            player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
            fd.Close();
            player.Prepare();
            player.Completion += (s1, e1) =>
            {
                taskCompletion.TrySetResult(true);
            };
            player.Error += (s1, e1) =>
            {
                taskCompletion.TrySetResult(false);
            };
            
            // The await ends only when the Completion or Error handler sets a result, so the
            // player is released after playback stops, not when it starts.
            var result = await taskCompletion.Task;
            player.Release();
            return result;
        }

      
    }
}
