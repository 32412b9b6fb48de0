/*
 * Declares event tracking and free-text message reporting.
 */
using System;
using Microsoft.AppCenter.Crashes;

namespace MasterApp
{
    public interface ITracking
    {
        void TrackEvent(String eventName);
        void SendMessage(String message);
    }
}
