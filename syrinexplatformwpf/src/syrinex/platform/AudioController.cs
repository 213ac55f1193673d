/*
 * Supplies the WPF IAudioController, whose constructor and four methods have empty bodies, so each
 * call returns at once without playing audio or hooking remote control.
 */
using System;
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;

namespace syrinex.platform
{
    public class AudioController : IAudioController
    {
        public AudioController()
        {
        }

        public void EnableRemoteControl(Action playAction, Action pauseAction)
        {

        }

        public void DisableRemoteControl()
        {

        }

        public void StartPlay(byte[] data)
        {

        }

        public void StopPlay()
        {

        }
    }
}
