using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JalroTo.GameEvents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalroTo.Tracking
{
    /// <summary>
    /// Reads a track file: a sequence of JSON messages each framed as a 7-bit encoded byte length
    /// then UTF-8 (the framing of the TCP protocol's messages); first the TrackHeader, then one
    /// TrackFrame per message to the end of the stream. An event's Data is read as the class its
    /// Type carries.
    /// </summary>
    public static class TrackReader
    {
        /// <summary>Reads a whole track from a seekable stream.</summary>
        public static TrackFile Read(Stream stream)
        {
            using (var reader = new BinaryReader(stream, new UTF8Encoding(), true))
            {
                var file = new TrackFile();
                file.Header = JsonConvert.DeserializeObject<TrackHeader>(reader.ReadString());
                var frames = new List<TrackFrame>();
                while (stream.Position < stream.Length)
                    frames.Add(ReadFrame(reader.ReadString()));
                file.Frames = frames.ToArray();
                return file;
            }
        }

        private static TrackFrame ReadFrame(string json)
        {
            JObject o = JObject.Parse(json);
            var frame = new TrackFrame();
            frame.Time = o.Value<double?>("Time") ?? 0;
            frame.Vessels = o["Vessels"] == null ? null : o["Vessels"].ToObject<VesselInfo[]>();
            var events = o["Events"] as JArray;
            if (events != null)
            {
                frame.Events = events.Select(e =>
                {
                    var type = (GameEventType)(e.Value<byte?>("Type") ?? 0);
                    JToken data = e["Data"];
                    return new GameEvent(type, data == null ? null : (GameEventData)data.ToObject(DataType(type)));
                }).ToArray();
            }
            return frame;
        }

        /// <summary>Class of an event's data, as EventsLog writes it.</summary>
        private static Type DataType(GameEventType type)
        {
            switch (type)
            {
                case GameEventType.RacerAdded: return typeof(RacerAddedEventData);
                case GameEventType.RacerRemoved:
                case GameEventType.RacerDisqualified:
                case GameEventType.VesselTimeOut: return typeof(VesselIdEventData);
                case GameEventType.WaitingForRacers:
                case GameEventType.RacePrestarted:
                case GameEventType.RaceStarted: return typeof(RaceEventData);
                case GameEventType.MarkValidated: return typeof(MarkValidatedEventData);
                case GameEventType.PenaltyImposed: return typeof(PenaltyImposedEventData);
                case GameEventType.PenaltyRescinded: return typeof(PenaltyRescinedEventData);
                case GameEventType.UpdateResults: return typeof(UpdateResultsEventData);
                case GameEventType.RuleStateChanged: return typeof(RuleStateChangedEventData);
                default: return typeof(GameEventData);
            }
        }
    }
}
