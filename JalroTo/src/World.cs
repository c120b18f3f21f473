/*
 * Simulates a sailing race: it holds vessels keyed by id, the course marks and the race clock, and
 * advances them each tick. Update moves every vessel and advances WorldTime. Then, during prestart
 * or race, it applies rule 17 and rule 18.2 priorities and records each change in
 * ChangeVesselToVesselStates, which every Update clears first. Vessels can be added, removed or
 * placed only while the state is WaitingForRacers; PrestartRace, StartRace and EndRace move the
 * state forward. Wind-shadow and safe-leeward queries fold other vessels' effects into one wind
 * multiplier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace JalroTo {
	/// <summary>
	/// One row of the race result table. IsValid and ToString treat reason IN_RACE as a slot with
	/// no vessel placed.
	/// </summary>
	public class RacerResultPosition {
		public ushort vesselId;              /// id of the racer
		public uint position;                /// position of the racer, 1-based;
		public EndRaceReason reason;	     /// reason of finish
		public float raceTime;               /// time when the racer reach the finish line, seconds 

		public bool IsValid { get { return reason != EndRaceReason.IN_RACE; } }

		public override string ToString() {
			if (reason == EndRaceReason.IN_RACE)
				return string.Format("pos: {0}; vessel ---; raceTime ---; reason ---", position);
			else 
				return string.Format("pos: {0}; vessel {1}; raceTime {2}; reason {3}", position, vesselId, raceTime, reason);
		}
	}

    public class World {
        /// <summary>
        /// Shared by all World instances: one hull model supplies bow, stern and hull length for
        /// every vessel in the rule checks.
        /// </summary>
        public static VesselModelDeclaration VesselModelDeclaration = VesselModelDeclaration.VesselJ80();
		/// <summary>
		/// Static, yet every World constructor rewrites its vertices to a unit diamond at ±1 on X
		/// and Y.
		/// </summary>
		public static JalroTo.Utils.Polyline MarkBound = new Utils.Polyline();

		private readonly Settings settings;
		
		/// <summary>
		/// Keyed by Vessel.Id. AddVessel uses Dictionary.Add, so adding an id already present
		/// throws.
		/// </summary>
		Dictionary<ushort, Vessel> vessels = new Dictionary<ushort, Vessel>();
		/// <summary>
		/// marks holds the distinct marks, and marksIterations is the sailing order built by
		/// AddMarks, where a mark may repeat (iterations {0,1,2,1,3} visits mark 1 twice). NextMark
		/// indexes marksIterations.
		/// </summary>
		Mark[] marks = new Mark[0];
		Mark[] marksIterations = new Mark[0];

        public double WorldTime;
		RaceState raceState = RaceState.WaitingForRacers;
		double startTime = 0;
		double prestartTime = 0;
		double endTime = 0;
		/// <summary>
		/// Both timers accumulate deltatime, and one period is subtracted when exceeded, so
		/// leftover time carries into the next call.
		/// </summary>
		private double trackTimer = 0;
		private double windShadowTimer = 0;

		/// <summary>
		/// Priority changes produced by the last Update; read them before the next Update clears
		/// the list.
		/// </summary>
		List<ChangeVesselToVesselState> changeVesselToVesselStates = new List<ChangeVesselToVesselState>();

		public World(Settings settings) {
			this.settings = settings;

			MarkBound.Verts = new Vector3[4];
			MarkBound.Verts[0] = new Vector3(1.0f, 0, 0);
			MarkBound.Verts[1] = new Vector3(0, 1.0f, 0);
			MarkBound.Verts[2] = new Vector3(-1.0f, 0, 0);
			MarkBound.Verts[3] = new Vector3(0, -1.0f, 0);
		}
		
		/// <summary>
		/// Returns null for an unknown id instead of throwing; CopyTo relies on this to choose
		/// between adding and copying.
		/// </summary>
		public Vessel GetVessel(ushort vesselId) {
			if (!vessels.ContainsKey(vesselId)) {
				return null;
			}
			return vessels[vesselId];
		}

		/// <summary>
		/// Vessels missing from clone are added as new Vessel copies, and existing ones are
		/// overwritten through Vessel.CopyTo. Vessels present only in clone stay. The mark arrays
		/// are assigned by reference, so both worlds share them, while settings and the change list
		/// remain the clone's own.
		/// </summary>
		public void CopyTo(World clone) {			
			clone.WorldTime = WorldTime;
			foreach (KeyValuePair<ushort, Vessel> vesselEntry in vessels) {
				Vessel cloneVessel = clone.GetVessel(vesselEntry.Key);
				if (cloneVessel == null) {
					clone.vessels.Add(vesselEntry.Key, new Vessel(vesselEntry.Value));
				} else {
					vesselEntry.Value.CopyTo(cloneVessel);
				}
			}
			
			clone.raceState = raceState;
			clone.startTime = startTime;
			clone.prestartTime = prestartTime;
			clone.endTime = endTime;
			clone.trackTimer = trackTimer;
			clone.windShadowTimer = windShadowTimer;
			clone.marks = marks;
			clone.marksIterations = marksIterations;
		}

		/// <summary>
		/// Order matters: all vessels move first, then WorldTime advances, then the rules read the
		/// new positions. Rules run only in Prestarted or Started and consider only vessels with
		/// IsInRace.
		/// </summary>
		public void Update(float deltatime, WindGrid windGrid) {
			var vesselDecl = World.VesselModelDeclaration;
			
			ChangeVesselToVesselStates.Clear();
			foreach (KeyValuePair<ushort, Vessel> pair in vessels) {
				pair.Value.Update(deltatime, windGrid, this);
			}
			
			WorldTime += deltatime;
			
			// ***** RACE RULES *****
			if(RaceState == RaceState.Prestarted || RaceState == RaceState.Started) {
				// Rule 17
				foreach (KeyValuePair<ushort, Vessel> pair in vessels) {
					Vessel v = pair.Value;
					if(v.IsInRace) {
						// Every ordered pair (v, oponent) is visited, so each pair is evaluated
						// twice with the roles swapped.
						foreach (KeyValuePair<ushort, Vessel> pair2 in vessels)	{
							Vessel oponent = pair2.Value;
							if(oponent != v && oponent.IsInRace) {
								ushort oponentKey = pair2.Value.Id;
								bool isVesselClearAstern = Race.IsClearAstern(v, oponent);
								bool isOponentClearAstern = Race.IsClearAstern(oponent, v);
								// Neither boat is clear astern of the other, i.e. they overlap.
								bool isPositionAmbiguous = !isVesselClearAstern && !isOponentClearAstern;
								// Measures from v's bow to the opponent's stern, each transformed
								// from hull-model coordinates by its own position matrix.
								Vector3 vesselBow = Vector3.Transform(vesselDecl.HullBow, v.Position);
								Vector3 oponentStern = Vector3.Transform(vesselDecl.HullStern, oponent.Position);
								float distance = (vesselBow - oponentStern).Length();

								// Rule 17 is granted only on the tick an overlap begins: v was
								// clear astern by the stored flag and is not now. It also needs v
								// to be leeward, the opponent's Tack to be non-zero and the two to
								// be within two hull lengths.
								if(settings.RaceRule17 && !isVesselClearAstern && v.RaceState.IsClearAstern(oponentKey)) {
									if(isPositionAmbiguous && Race.IsLeeward(v, oponent) && oponent.Tack != 0 && distance < VesselModelDeclaration.HullLength*2.0) {
										v.RaceState.SetRule17apply(oponentKey, true);
										ChangeVesselToVesselStates.Add(new ChangeVesselToVesselState() { Rule = "17", VesselId = v.Id, OponentId = oponentKey, SetupPriority = true });
									}
								}

								// Stored after the check above so that the next tick can detect
								// the change from clear astern to overlapped.
								v.RaceState.SetClearAstern(oponentKey, isVesselClearAstern);

								// The flag is cleared once the boats stop overlapping or, with
								// rule 17 enabled, are more than two hull lengths apart. A change
								// is logged only when SetRule17apply returns true.
								if( (settings.RaceRule17 && distance > VesselModelDeclaration.HullLength*2.0) || !(isPositionAmbiguous)) {
									if (v.RaceState.SetRule17apply(oponentKey, false)) {
										ChangeVesselToVesselStates.Add(new ChangeVesselToVesselState() { Rule = "17", VesselId = v.Id, OponentId = oponentKey, SetupPriority = false });
									}
								}
							}
						}

						
						// Rule 18.2
						var nextMark = GetMark(v.RaceState.NextMark);
						// GetMark returns null when NextMark falls outside marksIterations, and
						// rule 18.2 is then skipped.
						if(nextMark != null) {
							// Zone value from before UpdateMarkZoneInside; comparing it with the
							// new value detects entering (0 to non-zero) and leaving (non-zero to
							// 0).
							int prevInside = v.RaceState.InsideMarkZone;
							nextMark.UpdateMarkZoneInside(this, v.Position, v.RaceState);
							// inside changed
							if(prevInside == 0 && v.RaceState.InsideMarkZone != 0) {
								// reset state
								foreach (KeyValuePair<ushort, Vessel> pair2 in vessels) {
									Vessel oponent = pair2.Value;

									// Runs only when v enters the zone. Each other in-race,
									// unpenalised opponent is compared, unless both already share
									// the same next mark and zone value.
									if(oponent.IsInRace && v != oponent && !oponent.RaceState.IsPenalted) {
										if(v.RaceState.NextMark != oponent.RaceState.NextMark ||
											v.RaceState.InsideMarkZone != oponent.RaceState.InsideMarkZone) {
											// An opponent clear astern of v at entry gives v
											// priority over it.
											if(Race.IsClearAstern(oponent, v)) { // oponent is clear astern
												v.RaceState.SetRule18priority(oponent.Id, true);
												ChangeVesselToVesselStates.Add(new ChangeVesselToVesselState() { Rule = "18.2", VesselId = v.Id, OponentId = oponent.Id, SetupPriority = true });
											} else {
												// Otherwise priority needs an overlap, and at an
												// upper mark also the same tack. The inside boat of
												// the pair gets priority.
												if( (!nextMark.IsUpperMark || (nextMark.IsUpperMark && v.Tack == oponent.Tack)) && Race.IsOverlapped(v, oponent)) {
														bool isInside = Race.IsInside(v, oponent, nextMark, v.RaceState.InsideMarkZone);

														if(isInside) {
															v.RaceState.SetRule18priority(oponent.Id, true);
															ChangeVesselToVesselStates.Add(new ChangeVesselToVesselState() { Rule = "18.2", VesselId = v.Id, OponentId = oponent.Id, SetupPriority = true });
														} else {
															oponent.RaceState.SetRule18priority(v.Id, true);
															ChangeVesselToVesselStates.Add(new ChangeVesselToVesselState() { Rule = "18.2", VesselId = oponent.Id, OponentId = v.Id, SetupPriority = true });
														}
													}
											} /* if behind */
										} /* if boat inside or next mark changed */
									} /* if update is not our vessel */
								} /* pair loop*/
							} /* if new inside */

							
							// Leaving the zone drops all of v's rule 18 priorities.
							if(prevInside != 0 && v.RaceState.InsideMarkZone == 0) {
								v.RaceState.ResetRule18priority();
							}
						} /* nextMark != null */
					} /* if v.IsInRace */
				} /* pair1 loop */
			}
		}

		/// <summary>
		/// Unlike UpdateTracks, this updates every vessel, in race or not, at the current
		/// WorldTime.
		/// </summary>
		public void UpdateCourseTracks() {
			foreach (KeyValuePair<ushort, Vessel> pair in vessels)
            {
				var v = pair.Value;
				v.UpdateCourseTrack((float)WorldTime);
			}
		}

		/// <summary>
		/// trackUpdate turns true at most once per call, when the accumulated time passes one
		/// second. With deltatime 0.4 it turns true on the third call (1.2 &gt; 1), leaving 0.2 in
		/// the timer.
		/// </summary>
		public void UpdateTracks(float deltatime) {
            // 1 sec since now to last calculation
			bool trackUpdate = false;
			trackTimer += deltatime;
			double sec = 1;
			if(trackTimer > sec) {
				trackTimer -= sec;
				trackUpdate = true;
			}

			foreach (KeyValuePair<ushort, Vessel> pair in vessels) {
				var v = pair.Value;
				if(v.IsInRace) {
					v.UpdateTrack((float)this.WorldTime, trackUpdate);
				}
			}
		}
		
		public void UpdateWindShadows(float deltatime, WindGrid windGrid) {
            // settings.WindShadowCacheTime/(settings.WindShadowCacheSize - 2):  2 cache elements get reserved for export for viewer and for new position of boat
			bool windShadowUpdate = false;
			windShadowTimer += deltatime;
			// Interval between cached shadow samples. For example, WindShadowCacheTime 10 with
			// cache size 12 gives 10 / (12 - 2) = 1 second.
			double sec = settings.WindShadowCacheTime/(settings.WindShadowCacheSize - 2);
			if(windShadowTimer > sec) {
				windShadowTimer -= sec;
				windShadowUpdate = true;
			}
			
			foreach (KeyValuePair<ushort, Vessel> pair in vessels) {
				var v = pair.Value;
				if(v.IsInRace) {
					v.UpdateWindShadow(deltatime, windGrid, windShadowUpdate);
				}
			}
		}

		/// <summary>
		/// Ignored unless waiting for racers. The rotation angle is 90 - course, so course 90
		/// leaves the axes unrotated and course 0 rotates 90°.
		/// </summary>
		public void AddVessel(Vessel vessel, Vector3 position, float course) {
			if(raceState != RaceState.WaitingForRacers) {
				return;
			}
			vessel.Position = Matrix.CreateRotationZ(MathHelper.ToRadians(90.0f - course));
			vessel.Position.Translation = position;
			vessels.Add(vessel.Id, vessel);
		}

		/// <summary>
		/// rawPosition needs at least six floats: elements 0 to 3 fill M11, M12, M21 and M22, and
		/// elements 4 and 5 fill translation X and Y; Z stays 0.
		/// </summary>
		public void AddVessel(Vessel vessel, float[] rawPosition) {
			if(raceState != RaceState.WaitingForRacers) {
				return;
			}
			vessel.Position = new Matrix(
				rawPosition[0], rawPosition[1], 0f, 0f,
				rawPosition[2], rawPosition[3], 0f, 0f,
				0f, 0f, 1f, 0f,
				rawPosition[4], rawPosition[5], 0, 1f);
			vessels.Add(vessel.Id, vessel);
		}

		/// <summary>
		/// Ignored once the race has left WaitingForRacers; removing an unknown id does nothing.
		/// </summary>
		public void RemoveVessel(ushort id) {
			if(raceState != RaceState.WaitingForRacers) {
				return;
			}
			vessels.Remove(id);
		}

		/// <summary>
		/// Returns the live dictionary, the same object the Vessels property exposes.
		/// </summary>
		public Dictionary<ushort, Vessel> GetVessels() {
			return this.vessels;
		}

        public Dictionary<ushort, Vessel> Vessels
        {
            get
            {
                return this.vessels;
            }
        }

		/// <summary>
		/// Resets the race state and empties vessels and marks. WorldTime, the timers and the start
		/// and end times are left as they are.
		/// </summary>
		public void Clear() {
			raceState = RaceState.WaitingForRacers;
			marks = new Mark[0];
			marksIterations = new Mark[0];
            vessels.Clear();
		}

		/// <summary>
		/// Only records when the prestart is due, e.g. 100 + 30 gives prestartTime 130.
		/// </summary>
		public void WaitForRacers(double waitForRacersTime, float waitingDuration) {
			raceState = RaceState.WaitingForRacers;
			prestartTime = waitForRacersTime + waitingDuration;
		}
		
		/// <summary>
		/// Places the vessel with identity orientation at a free spot from GenerateInitialPos;
		/// ignored after WaitingForRacers.
		/// </summary>
		public void GoToInitialPosition(Vessel vessel) {
			if(raceState != RaceState.WaitingForRacers) {
				return;
			}
			vessel.Position = Matrix.Identity;
			vessel.Position.Translation = GenerateInitialPos();
        }

		/// <summary>
		/// With alignBoats, marks must be non-empty because marks[0] is read. Every vessel is reset
		/// and lined up 10 units below the start-gate midpoint, two hull lengths apart along X. The
		/// line begins half a unit per vessel to the left, so 4 vessels start at midpoint X - 2.
		/// </summary>
		public void PrestartRace(double startTime, bool alignBoats)
		{
			if(alignBoats) {
				var vesselDecl = World.VesselModelDeclaration;

				float spaceBetweenBoats = (float)vesselDecl.HullLength * 2;
				var firstMark = marks[0];
				Vector3 startPos = (firstMark.Position + firstMark.PositionSecondary) / 2.0f;
				startPos -= new Vector3(0, 10, 0);
				startPos.X -= vessels.Count*0.5f;
				foreach (var pair in vessels) {
					var vessel = pair.Value;
					vessel.Reset();
					vessel.Position = Matrix.CreateTranslation(startPos);
					startPos.X += spaceBetweenBoats;
				}
			}
			raceState = RaceState.Prestarted;
			this.startTime = startTime;
		}

		/// <summary>
		/// endTime becomes WorldTime + raceMaxDuration, and every vessel's NextMark is set to 0,
		/// the first entry of marksIterations.
		/// </summary>
		public void StartRace(double startTime, float raceMaxDuration) {
			raceState = RaceState.Started;
			endTime = this.WorldTime + raceMaxDuration;
            foreach (var pair in vessels)
            {
                Vessel v = pair.Value;
                v.RaceState.NextMark = 0;
            }
		}

        public void EndRace(double endTime) {
			raceState = RaceState.Ended;
			this.endTime = endTime;
        }

		/// <summary>
		/// Sets Ended like EndRace but leaves endTime unchanged.
		/// </summary>
		public void CompleteRace(double completeTime) {
			raceState = RaceState.Ended;
		}
		
		/// <summary>
		/// Returns Vector3.Zero without marks, and the point 10 units below the start-gate midpoint
		/// when there are no vessels. Otherwise it steps outward one unit at a time, right before
		/// left, and takes the first point whose closest vessel is more than 12 units away. With
		/// one vessel at the start point, x = 13 is chosen. If no step up to 999 qualifies, the
		/// unshifted point is returned.
		/// </summary>
		public Vector3 GenerateInitialPos() {
			if(marks.Length == 0) { return Vector3.Zero; }
			Mark startGate = marks[0];
			Vector3 startPos = (startGate.Position + startGate.PositionSecondary)/2.0f;
			startPos -= new Vector3(0,10,0);
			if(vessels.Count == 0) {
                return startPos;
            }
            float min_dist = 12;
			for(float x = 0; x < 1000; x++) {
                Vector3 pos_r = startPos + Vector3.UnitX * x;
                Vector3 pos_l = startPos - Vector3.UnitX * x;

				Vessel closestR = GetClosestVessel(pos_r);
				Vessel closestL = GetClosestVessel(startPos - Vector3.UnitX * x);
				if(closestR != null) {
                    Vector3 diff_r = pos_r - closestR.Position.Translation;
                    if(diff_r.Length() > min_dist) {
                        startPos = pos_r;
                        break;
                    }
				}
				if(closestL != null) {
					if((pos_l - closestL.Position.Translation).Length() > min_dist) {
                        startPos = pos_l;
                        break;
                    }
				}
			}
			return startPos;
		}

		/// <summary>
		/// Indexes the sailing order marksIterations; returns null for any index outside 0 to
		/// Length - 1.
		/// </summary>
		public Mark GetMark(int index) {
			if(index < 0) {
				return null;
			}
			if(index >= marksIterations.Length) {
				return null;
			}
			return marksIterations[index];
		}

		/// <summary>
		/// First mark with the START role in marks, or null if there is none.
		/// </summary>
		public Mark GetStartGate()
		{
			return marks.FirstOrDefault(m => m.RuleRole == Mark.enRuleRole.START);
		}

		public Mark GetFinishGate()
		{
			return marks.FirstOrDefault(m => m.RuleRole == Mark.enRuleRole.FINISH);
		}

		/// <summary>
		/// Counts course entries, so a repeated mark counts once per visit.
		/// </summary>
		public int TotalMarksCount {
			get {
				return marksIterations.Length;
			}
		}

		//ANM = AreaNeededManeuver
		public bool IsNonANMVessel(Vessel myVessel, Vessel vessel) {
			// A null myVessel yields false. The result is true when myVessel is two or more marks
			// ahead (NextMark 5 against 3), or exactly one ahead while vessel is not approaching
			// its next mark.
			if(myVessel == null) {return false;}
			if(myVessel.RaceState.NextMark - vessel.RaceState.NextMark > 1) { return true; }
			if(myVessel.RaceState.NextMark > vessel.RaceState.NextMark && !vessel.IsApproachingToNextMark(this)) { return true; }
			return false;
		}

		/// <summary>
		/// Returns a wind multiplier at (X, Y): below 1 inside a shadow, above 1 in a blow-up band
		/// and 1 when unaffected. Vessels other than ignoreVessel that are in race and pass the
		/// penalty and ANM filters contribute, and the largest power and the largest blow-up are
		/// kept.
		/// </summary>
		public float GetWindShadow(float X, float Y, Vessel ignoreVessel) {
			Vector3 point = new Vector3(X, Y, 0);
			float maxPower = 0.0f;
			float maxBlowUp = 0.0f;

			foreach (var pair in vessels) {
				if(pair.Value == ignoreVessel) { continue; }
				var vessel = pair.Value;
				if(!vessel.IsInRace) { continue; }
				if(vessel.Settings.WindShadowIgnorePenalted && vessel.RaceState.IsPenalted) { continue; }
				if(vessel.Settings.WindShadowIgnoreNonANM && IsNonANMVessel(ignoreVessel, vessel)) { continue; }

				// Squared distance, compared against squared values throughout.
				float minDist = 1e32f;
				int segment = 0;
				float closestOfs = 0.0f;

				// Finds the shadow polyline segment nearest to the point. With fewer than two
				// shadow points, segment stays 0 and the vessel is skipped.
				for(int i = 1; i < vessel.WindShadow.Count; ++i){
					var windShadowItemA = vessel.WindShadow[i - 1];
					var windShadowItemB = vessel.WindShadow[i];

					Vector3 v0 = new Vector3(windShadowItemA.X, windShadowItemA.Y, 0);
					Vector3 v1 = new Vector3(windShadowItemB.X, windShadowItemB.Y, 0);

					float ofs;
					Vector3 closest = Utils.SegmentClosestPoint2d(v0, v1, point, out ofs);

					Vector3 d = point - closest;
					float dist = Vector3.Dot(d, d);
                    if(dist <= minDist) {
                        minDist = dist;
                        segment = i;
                        closestOfs = ofs;
                    }
				}

                if(segment == 0) continue;

                var windShadowItemSegA = vessel.WindShadow[segment - 1];
                var windShadowItemSegB = vessel.WindShadow[segment];

				Vector3 vs0 = new Vector3(windShadowItemSegA.X, windShadowItemSegA.Y, 0);
				Vector3 vs1 = new Vector3(windShadowItemSegB.X, windShadowItemSegB.Y, 0);
				// The sign of the cross product's Z says which side of the segment the point lies
				// on; it selects which sign of BlowUpBorder applies.
				float ccw = Vector3.Cross(point - vs0, vs1 - vs0).Z;

				// Age is interpolated at the closest point and normalised by cache time. It fades
				// in over the first eighth and out over the last third: age 0.05 gives strength
				// 0.4, age 0.5 gives 1 and age 0.9 gives 0.3.
				float age = MathHelper.Lerp(windShadowItemSegA.Time, windShadowItemSegB.Time, closestOfs);
				age = age / (float)vessel.Settings.WindShadowCacheTime;
				float fadeIn = Math.Min(age * 8.0f, 1.0f);
				float fadeOut = Math.Min(3.0f * (1.0f - age), 1.0f);
                float strength = Math.Max(Math.Min(fadeIn, fadeOut), 0.0f);

				Vector2 dxy = Utils.Lerp(
					new Vector2(windShadowItemSegA.DX, windShadowItemSegA.DY),
					new Vector2(windShadowItemSegB.DX, windShadowItemSegB.DY),
					closestOfs);

				// The squared reach is scaled by strength squared to compare with the squared
				// minDist. With dxy (3,4) and strength 1, distMax is 25, and a point 2.5 away
				// (minDist 6.25) gets power 1 - sqrt(0.25) = 0.5 before scaling by
				// WindShadowMaxValue.
				float distMax = Vector2.Dot(dxy, dxy)*strength*strength;
				if(distMax < 0.0001) { continue; }
				if(minDist > distMax) { continue; }
                float power = 1.0f - (float)Math.Sqrt(minDist / distMax);
				power *= (float)settings.WindShadowMaxValue;
				maxPower = Math.Max(power, maxPower);

				float blowupBlend = MathHelper.Lerp(windShadowItemSegA.BlowUpBorder, windShadowItemSegB.BlowUpBorder, closestOfs);
				// Rises from 0 at half the reach to 1 at its edge; a distance ratio of 0.75 gives
				// 0.5.
				float blowup = 2.0f * (float)Math.Sqrt(minDist/distMax) - 1.0f;
                blowup = Math.Max(blowup, 0.0f);
				// Kept only when the side sign matches the sign of BlowUpBorder, scaled by its
				// magnitude.
				if(ccw > 0 && blowupBlend > 0)
					blowup *= blowupBlend;
				else if(ccw < 0 && blowupBlend < 0)
					blowup *= -blowupBlend;
				else
					blowup = 0;
				maxBlowUp = Math.Max(blowup, maxBlowUp);
			}

			// Any blow-up overrides the shadow; shadow reduction is capped at WindShadowMaxValue.
			if (maxBlowUp > 0.0f)
				return 1.0f + maxBlowUp;
			else
				return 1.0f - Math.Min(maxPower, (float)settings.WindShadowMaxValue);
		}

		/// <summary>
		/// Unlike GetWindShadow, every vessel except ignoreVessel counts, with no in-race or
		/// penalty filter; the result is 1 minus the strongest power.
		/// </summary>
		public float GetSafeLeeward(float X, float Y, Vessel ignoreVessel) {
			Vector3 point = new Vector3(X, Y, 0);

			float maxPower = 0.0f;
			
			foreach (var pair in vessels) {
				if(pair.Value == ignoreVessel) { continue; }
				var vessel = pair.Value;
				float power = vessel.GetSafeLeewardPowerAtPoint(point);

				maxPower = Math.Max(power, maxPower);
			}
			return 1.0f - maxPower;
		}

		/// <summary>
		/// Returns null only when there are no vessels; on a tie the vessel met first is kept.
		/// </summary>
		public Vessel GetClosestVessel(Vector3 pt) {
			double minDist = double.MaxValue;
			Vessel closest = null;
			
			foreach (var pair in vessels) {
				var v = pair.Value;
				double dist = (v.Position.Translation - pt).Length();
				if(closest == null || dist < minDist) {
					minDist = dist;
					closest = v;
				}
			}
			
			return closest;
		}
		
		/// <summary>
		/// Finished vessels report 0 marks. Other ended vessels report count + 1, more than any
		/// racing vessel can have. For racers, marks left excludes the next mark, so 5 entries with
		/// NextMark 1 give 3 plus the distance to entry 1.
		/// </summary>
		public DistanceToFinish GetVesselDistanceToFinish(Vessel v) {
			if(v.RaceState.EndRaceReason == EndRaceReason.FINISH) {
				return new DistanceToFinish { Distance = 0, Marks = 0 };
			}

			if(v.RaceState.EndRaceReason != EndRaceReason.IN_RACE) {
				return new DistanceToFinish { Distance = 0, Marks = marksIterations.Count() + 1 };
			}

			int nextMarkIndex = v.RaceState.NextMark;
			// A negative NextMark counts as 0 for marksLeft, but GetMark then returns null, so
			// Distance is 0.
			if(nextMarkIndex < 0) {
				nextMarkIndex = 0;
			}
			int marksLeft = marksIterations.Count() - nextMarkIndex - 1;
			var mark = GetMark(v.RaceState.NextMark);
			return new DistanceToFinish {
				Distance = mark != null ? (float)mark.DistanceToMark(v.Position.Translation) : 0,
				Marks = marksLeft
			};
		}
		
		/// <summary>
		/// Returns up to three course entries starting one before index, keyed by course index.
		/// Index 0 yields entries 0 to 2, and index 4 yields 3 to 5 where they exist.
		/// </summary>
		public Dictionary<uint, Mark> GetVisibleMarks(int index) {
			Dictionary<uint, Mark> res = new Dictionary<uint, Mark>();
			index--;
			while(index < marksIterations.Length) {
				if(index >= 0) {
					res.Add((uint)index, marksIterations[index]);
					if(res.Count >= 3) {
						break;
					}
				}
				index++;
			}
			return res;
		}
		
		public RaceState RaceState {
			get {
				return raceState;
			}
		}

		/// <summary>
		/// iterations lists indices into marks in sailing order; an index outside marks throws
		/// IndexOutOfRangeException.
		/// </summary>
		public void AddMarks(Mark[] marks, int[] iterations) {
			this.marks = marks;
			marksIterations = new Mark[iterations.Length];
            for (int i = 0; i < iterations.Length; i++) {
                marksIterations[i] = marks[iterations[i]];
            }
		}

		public double PrestartTime {
			get {
				return prestartTime;
			}
		}

		public double StartTime {
			get {
				return startTime;
			}
		}

		public double EndTime {
			get {
				return endTime;
			}
		}

		public Settings Settings {
			get {
				return this.settings;
			}
		}
		
		/// <summary>
		/// Builds one row per vessel with positions 1 to N. Each vessel with a non-zero
		/// EndRaceReason is placed at row EndRacePosition - 1, which must lie in that range.
		/// Unclaimed rows keep the default reason and vesselId 0.
		/// </summary>
		public RacerResultPosition[] GetRaceResults() {
            RacerResultPosition[] results = new RacerResultPosition[vessels.Count];
            for (int i = 0; i < vessels.Count; ++i)
            {
                results[i] = new RacerResultPosition();
                results[i].position = (uint)i + 1;
            }

            foreach (var pair in vessels)
            {
                if (pair.Value.RaceState.EndRaceReason != 0)
                {
                    int index = pair.Value.RaceState.EndRacePosition - 1;
                    results[index].raceTime = (float)pair.Value.RaceState.EndRaceTime;
                    results[index].reason = pair.Value.RaceState.EndRaceReason;
                    results[index].vesselId = pair.Value.Id;
                }
            }
			return results;
		}

		/// <summary>
		/// Live list whose contents are replaced on every Update.
		/// </summary>
		public List<ChangeVesselToVesselState> ChangeVesselToVesselStates {
			get {
				return this.changeVesselToVesselStates;
			}
		}

		/// <summary>
		/// One flag change: Rule is "17" or "18.2", and VesselId's flag toward OponentId was set
		/// (true) or cleared (false) according to SetupPriority.
		/// </summary>
		public class ChangeVesselToVesselState {
			public string Rule;
			public ushort VesselId;
			public ushort OponentId;
			public bool SetupPriority;
		}
	}
}
