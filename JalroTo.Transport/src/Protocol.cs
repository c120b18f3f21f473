using System;
using System.Linq;
using System.Net.Sockets;
using Newtonsoft.Json;
using JalroTo.Dto;
using GameEventType = JalroTo.GameEvents.GameEventType;
using GameEventData = JalroTo.GameEvents.GameEventData;
using JalroTo.Logging;

namespace JalroTo.Transport
{
    public class UpdateProfileRequest
    {
        public String Email;
        public String BoatName;
        public Boolean IsSubscribed;
        public String Nationality;
    }

    public class ContinueRequest
    {
        public int SessionId;
        public int EventsCount;
        public bool WasListening;
    }

    public class GetProfileRequest
    {
    }

    public class TransportPlayerInfo
    {
        public Guid Guid;         // UNIQUE. The unique identifier for the user.
        public string Name;       // Username of the player
        public PlayerPlatform Platform; // Platform the player comes from.
        public bool IsLatestVersion; // Has the latest version of the app
        public bool IsInRace;     // Is the player in a race?
        public string RaceState;  // Player race state
        public string Flag;       // Easy reference to the flag of the player (straight from locale settings)
        public float Rating;      // The player's rating
        public int RatingPosition;// The player's rating position (if generated at the server)
        public int Races;         // The number of races the player has done
        public int Wins;          // The number of wins the player has had

        public TransportPlayerInfo() {
            Guid = Guid.NewGuid();
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }
    }

    public class GetProfileResponse
    {
        public String Email;
        public String BoatName;
        public String Nationality;
        public Boolean IsSubscribed;
        public Boolean IsEmailConfirmed;
        public Guid UserGuid;
        public Guid ChampionshipGuid;
    }

    public class TransportRaceInfo
    {
        public TransportPlayerInfo[] Players;
        public int RaceId;
        public String Name;
        public String RaceState;
        public DateTime StartTime;
        public String Url;
        /// <summary>"Time" when Duration is in seconds, else Duration is a distance in metres.</summary>
        public String DurationType;
        public float Duration;
        /// <summary>Index in Players of the winner.</summary>
        public int Winner;
    }

    public class JoinRaceRequest
    {
        public int? RaceId;
        public bool ForceJoin; //if user already joined race - force rejoin him
    }

    public class InLobbyRequest
    {

    }

    public class InLobbyResponse
    {
        public Boolean IsAuthentificated;
        public Guid EventGuid;
        public String EventDescription;
        public String[] ServerMessages;
        public TransportPlayerInfo[] Players;
        public Int32 MyPlayerInfoIndex;
        public TransportRaceInfo[] Races;
        public int? InvitedToRace;
        public String InvitedToRaceMessage;
    }


    public class SignInResponse
    {
        public String Name;
        public Boolean IsEmailConfirmed;
        public String Token;
    }
}
namespace JalroTo.Transport.Android
{
    /// <summary>
    ///  Class that provides access to compiled resources (such as Layouts and 
    ///        strings) stored in the res/* directories.
    ///</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public class Resource
    {

        static Resource()
        {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public Resource(){
        }
        public class Attribute
        {

            static Attribute()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Attribute()
            {
            }
        }

        public class String
        {

            public static int library_name = 2130837504;

            static String()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private String()
            {
            }
        }
    }}
