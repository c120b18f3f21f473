/*
 * Gathers the platform-specific services that shared game code depends on: preferences, device
 * info, sound, client info and the user data folder. It also offers methods that open native
 * login, profile, name, chat, settings and message forms, a browser, a folder or the race
 * launcher. Forms that talk to the server receive the IGameServerConnection. Chat and race
 * invitations report the user's answer through an Action<bool> callback.
 */
using System;
using System.Drawing;
using JalroTo.Client.Logic;
using JalroTo.Client.Sound;
using JalroTo.Client.Transport;

namespace JalroTo.MG.Platform
{
    public interface IPlatformServices
    {
        IPreferencesService PreferenceService { get; }

        IDeviceInfoService DeviceInfoService { get; }

        ISoundProvider SoundProvider { get; }

        ClientInfo ClientInfo { get; }

        /// <summary>
        /// Содержит путь к папке с данными пользователя.
        /// </summary>
        string UserAppFolder { get; }

        /// <summary>
        /// prevLoginFailed is optional and defaults to false.
        /// </summary>
        void ShowLoginForm(IGameServerConnection connection, bool prevLoginFailed = false);

        void ShowEditProfileForm(IGameServerConnection connection);

        void ShowNameForm(IGameServerConnection connection);

        void LoginViaProvider(IGameServerConnection connection, string provider);

        void ShowChatForm(IGameServerConnection connection, Action<bool> callback, RectangleF touchRect);

        void ShowMessageBox(string message);

        void ShowInvitationToRace(string message, Action<bool> callback);

        void ShowSettingForm(WorldSettings settings, IGameServerConnection connection);

        void OpenBrowser(string url);

        void OpenFolder(string subdir);

        /// <summary>
        /// Только для Windows.
        /// </summary>
        void StartRaceLauncher();

        void RateThisAppForm();

        void OnActivateWanted();

        WorldSettings ReadLaunchSettings();
    }
}
