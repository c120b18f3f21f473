/*
 * Reports loading progress. IsFinished becomes true once Progress reaches 1. New instances and
 * GameLoadingFinished start finished and successful.
 */
using System;
using JalroTo.Client;
using Microsoft.Xna.Framework;

namespace JalroTo.Client.Logic
{
    public class GameLoadingState
    {
        public bool IsFinished
        {
            get { return Progress >= 1; }
        }

        public bool Successed = true;

        public float Progress = 1f;
        public string Stage = "";

        /// <summary>
        /// Shared instance with public mutable fields, so any change is seen by every user.
        /// </summary>
        public static GameLoadingState GameLoadingFinished = new GameLoadingState()
        { Successed = true, Progress = 1f, Stage = "" };
    }
}
