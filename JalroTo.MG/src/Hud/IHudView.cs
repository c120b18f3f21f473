/*
 * Contract between race logic and the in-game HUD. Most members are write-only setters that push
 * display text, colors and penalty counts into the view. Getters read back the spinnaker,
 * free-sails and horn button states. The SetReal methods report the vessel's actual state to those
 * buttons, and the events report exit taps, wheel changes and zoom changes.
 */
using System;
using Microsoft.Xna.Framework;
using JalroTo.Client.Logic;
using JalroTo.MG.Hud.Elements;

namespace JalroTo.MG.Hud
{
    /// <summary>
    /// Описывает интерфейс UI игры.
    /// </summary>
    public interface IHudView
    {
        event EventHandler TopPanelExitTap;
        event EventHandler WheelChanged;
        event EventHandler ZoomChanged;

        OnOffState SpinnakerButtonState { get; }
        void SetRealSpinnakerState(OnOffState realSpinnakerState);

        bool FreeSailsButtonControlState { get; }
        void SetRealFreeSailsState(OnOffState freeSailsState);
        bool HornButtonControlState { get; }

        void StartCountdown(GameTime engineTime, double engineRaceStartTime);
        ISailSounds SailSounds { set; }

        float WheelPos { get; set; }
        float ZoomPos { get; set; }
        string TimeText { set; }
        Color TimeColor { set; }
        int PenaltyCount { set; }
        string PenaltyRuleText { set; }
        string PenaltyElapsedTimeText { set; }
        string LapsText { set; }
        string WindSpeed { set; }
        string WindAngle { set; }
        string VesselSpeed { set; }

        void ShowMessage(string text);
        /// <summary>
        /// In seconds
        /// </summary>
        void ShowMessage(string text, double duration);

        IFinishPanelView FinishPanel { get; }
    }
}
