/*
 * Declares platform audio playback, recording to a file path, and the audio file extension in use.
 */
using System;
using System.Threading.Tasks;

namespace MasterApp
{
    public interface ISMedia
    {
        void playSound(String filepath);
        void stopPlay();

        Task<String> initAudioRecordAsync(String filepath);

        void startRecord();
        void stopRecord();

        String getFileExtAudio();
    }
}
