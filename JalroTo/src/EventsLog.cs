/*
 * An append-only, thread-safe log of race events. Each public virtual recorder wraps its arguments
 * in the matching event-data object and passes it, with its event type, to AddGameEvent.
 * AddGameEvent appends the event under a write lock and refreshes a cached count. A consumer can
 * poll Count and then call Take with the number of events it has already read, getting only the
 * newer ones under a read lock. Disposing releases the lock, so calls that take the lock can no
 * longer be used after that.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using JalroTo.GameEvents;

namespace JalroTo
{
    public class EventsLog: IDisposable
    {
        private bool disposed = false;
        /// <summary>
        /// With NoRecursion, a thread that re-enters the lock it already holds gets a
        /// LockRecursionException. AddGameEvent and Take never call each other, so this cannot
        /// happen here.
        /// </summary>
        private readonly ReaderWriterLockSlim rwLock =
            new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private readonly List<GameEvent> gameEventItems = new List< GameEvent>();
        /// <summary>
        /// A copy of the list size, written only inside the write lock so Count can read it without
        /// locking. An int read is atomic, so a reader sees either the old or the new size.
        /// </summary>
        private int count;

        protected void AddGameEvent(GameEventType type, GameEventData data)
        {
            rwLock.EnterWriteLock();
            try {
                gameEventItems.Add(new GameEvent(type, data));
                // Set only after Add succeeds, so Count never reports more events than the list
                // holds.
                count = gameEventItems.Count;
            }
            finally {
                rwLock.ExitWriteLock();
            }
        }

        public virtual void WaitingForRacers(double worldTime, float duration)
        {
            AddGameEvent(GameEventType.WaitingForRacers,
                new RaceEventData() { GameTime = worldTime, Duration = duration });
        }

        public virtual void RacePrestarted(double worldTime, float duration, string text)
        {
            AddGameEvent(GameEventType.RacePrestarted,
                new RaceEventData() { GameTime = worldTime, Duration = duration, Text = text });
        }

        public virtual void RaceStarted(double worldTime, float duration)
        {
            AddGameEvent(GameEventType.RaceStarted,
                new RaceEventData() { GameTime = worldTime, Duration = duration });
        }

        public virtual void RuleStateChanged(ushort vesselId, ushort oponentId, string rule, int state)
        {
            AddGameEvent(GameEventType.RuleStateChanged,
                new RuleStateChangedEventData() {
                    VesselId = vesselId,
                    OponentId = oponentId,
                    Rule = rule,
                    State = state
                });
        }

        public virtual void MarkValidated(double worldTime, ushort vesselId, short markId)
        {
            AddGameEvent(GameEventType.MarkValidated,
                new MarkValidatedEventData() {
                    GameTime = worldTime,
                    VesselId = vesselId,
                    MarkId = markId
                });
        }

        public virtual void PenaltyImposed(
            double worldTime, ushort vesselId, string ruleId, float duration, double angleToWind)
        {
             AddGameEvent(GameEventType.PenaltyImposed,
                new PenaltyImposedEventData() {
                    GameTime = worldTime,
                    VesselId = vesselId,
                    RuleId = ruleId,
                    Duration = duration,
                    AngleToWind = angleToWind
                });
        }

        public virtual void PenaltyRescinded(double worldTime, ushort vesselId, string ruleId)
        {
            AddGameEvent(GameEventType.PenaltyRescinded,
                new PenaltyRescinedEventData() {
                    GameTime = worldTime,
                    VesselId = vesselId,
                    RuleId = ruleId
                });
        }

        public virtual void RacerDisqualified(double worldTime, ushort vesselId)
        {
            AddGameEvent(GameEventType.RacerDisqualified,
                new VesselIdEventData() {
                    GameTime = worldTime,
                    VesselId = vesselId
                });
        }

        public virtual void RaceEnded(double worldTime)
        {
            AddGameEvent(GameEventType.RaceEnded,
                new GameEventData() { GameTime = worldTime });
        }

        /// <summary>
        /// Returns every event from position index to the end, as a new array the caller can use
        /// after the lock is released.
        /// </summary>
        public GameEvent[] Take(int index)
        {
            // A negative index returns an empty array without entering the lock.
            if (index < 0) return new GameEvent[0];
            rwLock.EnterReadLock();
            try {
                // For example, with 5 events and index 3, this returns events 3 and 4. An index of
                // 5 or more returns an empty array.
                return index >= gameEventItems.Count? new GameEvent[0]:
                    gameEventItems.Skip(index).Take(gameEventItems.Count - index).ToArray();
            }
            finally {
                rwLock.ExitReadLock();
            }
        }

        public int Count
        {
            get { return count; }
        }

        public virtual void UpdateResults(double worldTime, ushort vesselId, uint position, byte reason, float duration)
        {
            AddGameEvent(GameEventType.UpdateResults,
                new UpdateResultsEventData() {
                    GameTime = worldTime, 
                    VesselId = vesselId,
                    Position = position,
                    Reason = reason,
                    Duration = duration
                });
        }

        public bool IsDisposed { get { return disposed; } }

        /// <summary>
        /// The finalizer is suppressed because the lock has already been released here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~EventsLog()
        {
            Dispose(false);
        }

        /// <summary>
        /// When disposing is false the call comes from the finalizer, and the lock is left alone.
        /// The disposed flag turns repeated calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed) {
                if (disposing) {
                    rwLock.Dispose();
                }
                disposed = true;
            }
        }
    }
}
