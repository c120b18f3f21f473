/*
 * Draws one sailing vessel and its overlays with MonoGame. The overlays are the textured hull,
 * sails, boom, rudder and bowsprit, wake triangles, a ground mesh, a wind-shadow ribbon, a polar
 * speed curve, a stern line, a safe-leeward outline, a horn quad, proper-course rays and collision
 * segments. LoadContent must run first: it loads the updateable model and texture, creates one
 * BasicEffect per overlay and calls ReloadModel. ReloadModel caches the named meshes and pivot
 * bones that Draw reads, and Update refreshes those caches from the current model resource. Each
 * Draw method takes vessel state plus view and projection matrices, fills a preallocated vertex
 * array or sets mesh effects, and issues its own draw call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
 
using JalroTo.MG.Helpers;
using JalroTo.MG.Hud;
using JalroTo.Client.Sound;


namespace JalroTo.MG.Render 
{
	/// <summary>
	/// Holds the GPU resources and scratch vertex arrays used to draw vessels. Every call
	/// overwrites the arrays, so one instance draws vessels one after another.
	/// </summary>
	class VesselGraphics
	{
		/// <summary>
		/// Number of angular steps in the polar curve. polarVerts holds one more vertex so both
		/// ends of the sweep are sampled, and polarInds has room for two indices per step.
		/// </summary>
		private const int polarVertsCount = 180;
		
		//draw resource
		private UpdateableResource<Model> ModelVessel;
		/// <summary>
		/// Sub-meshes found by name in ReloadModel. Any of them stays null when the model lacks
		/// that part, and Draw checks each one before use.
		/// </summary>
		private ModelMesh MeshRudder, MeshBoom, MeshMainsail, MeshJib, MeshSpinnaker, MeshGennaker, MeshBowsprit, MeshGround;
		 /// <summary>
		 /// Every mesh named hull is kept here, since there may be several. Each is drawn with the
		 /// same body transform and hull colour.
		 /// </summary>
		 List<ModelMesh>  MeshsHull = new List<ModelMesh>();
		/// <summary>
		/// Pivot bones that split a movable part's bone chain. Draw applies the transforms below
		/// the pivot, then the part's rotation or scale, then the pivot and its ancestors.
		/// </summary>
		private ModelBone BoneBoom, BoneJib, BoneRudder, BoneGennaker;
		/// <summary>
		/// Draw binds this texture's current Resource to every vessel mesh effect on each frame.
		/// </summary>
		private UpdateableResource<Texture2D> VesselTexture;
		/// <summary>
		/// Texture for the ground mesh, used by DrawAO with lighting switched off.
		/// </summary>
		Texture2D GroundTexture;
		/// <summary>
		/// Draws the wind-shadow texture at half alpha. DrawWindShadow also turns on vertex colours
		/// so the per-vertex tint multiplies the texture.
		/// </summary>
		private BasicEffect windShadowEffect;
		private Texture2D windShadowTexture;
		private BasicEffect boatWaveEffect;
		/// <summary>
		/// Uses per-vertex colours so the polar vertex nearest the current heading can be marked.
		/// </summary>
		private BasicEffect polarEffect;
		private BasicEffect sternLineEffect;
		private BasicEffect safeLeewardEffect;
		Texture2D HornTexture;
		BasicEffect HornEffect;
		BasicEffect DrawLineEffect;
		/// <summary>
		/// Copied from the model declaration in LoadContent. When it is false, Draw inverts the
		/// mirroring test so the sail belly faces the other way for the same trim angle.
		/// </summary>
		bool defaultLeftTack = true; //перменная, в которой хранится доя галса

		/// <summary>
		/// Two vertices per shadow sample, so 128 vertices hold at most 64 samples. Each pair of
		/// neighbouring samples forms a quad of six indices, and 378 indices cover the 63 quads
		/// between 64 samples.
		/// </summary>
		private VertexPositionColorTexture[] windShadowVerts = new VertexPositionColorTexture[128];
		private short[] windShadowIndexes = new short[378];
		/// <summary>
		/// Three vertices per triangle and two triangles per wave point, so 192 vertices hold 32
		/// points.
		/// </summary>
		private VertexPositionTexture[] boatWaveVerts = new VertexPositionTexture[192];
		private VertexPositionColor[] polarVerts = new VertexPositionColor[polarVertsCount + 1];
		private short[] polarInds = new short[polarVertsCount * 2];
		/// <summary>
		/// A fixed unit segment; DrawSternLine only changes the world matrix to size and place it.
		/// </summary>
		private VertexPositionColor[] sternLineVerts = new VertexPositionColor[2];
		/// <summary>
		/// Closed outline: vessel position, three points on the circle, then the vessel again,
		/// drawn as a four-segment line strip.
		/// </summary>
		private VertexPositionColor[] safeLeewardVerts = new VertexPositionColor[5];

		/// <summary>
		/// Casts content to ContentManagerWithCache, so any other manager type fails the cast.
		/// World.VesselModelDeclaration supplies the model file name and the default tack. The mesh
		/// and bone caches are filled here so they exist before the first Draw.
		/// </summary>
		public void LoadContent(ContentManager content, GraphicsDevice graphicsDevice)
		{
			var decl = World.VesselModelDeclaration;
			
			//draw resuorce
			ModelVessel = ((ContentManagerWithCache)content).LoadUpdateable<Model>(decl.ModelFileName);
			defaultLeftTack = decl.DefaultPortTack;
			windShadowTexture = content.Load<Texture2D>("Textures/WindShadow");
			// Caches meshes and bones from the model just loaded, before any draw call reads them.
			ReloadModel(ModelVessel.Resource);
			VesselTexture = ((ContentManagerWithCache)content).LoadUpdateable<Texture2D>("Textures/j80_AO");
			// Passes the PNG image, decoded on the graphics device, to the updateable texture
			// through UpdateManually.
			VesselTexture.UpdateManually(((ContentManagerWithCache)content).LoadImageFile("Textures/j80_AO.png", graphicsDevice));
			GroundTexture = content.Load<Texture2D>("Textures/j80_grAO");
			
			// Texturing and half alpha are set here; VertexColorEnabled is switched on later, in
			// DrawWindShadow.
			windShadowEffect = new BasicEffect(graphicsDevice);
			windShadowEffect.VertexColorEnabled = false;
			windShadowEffect.Alpha = 0.5f;
			windShadowEffect.Texture = windShadowTexture;
			windShadowEffect.TextureEnabled = true;
			
			windShadowEffect.DiffuseColor = Color.White.ToVector3();

			polarEffect = new BasicEffect(graphicsDevice);
			polarEffect.VertexColorEnabled = true;
			polarEffect.Alpha = 0.5f;

			boatWaveEffect = new BasicEffect(graphicsDevice);

			sternLineEffect = new BasicEffect(graphicsDevice);
			// Set once here: the segment runs from −Y to +Y, and only the world matrix changes per
			// draw.
			sternLineVerts[0].Position = - Vector3.UnitY;
			sternLineVerts[1].Position = Vector3.UnitY;

			safeLeewardEffect = new BasicEffect(graphicsDevice);

			HornTexture = content.Load<Texture2D>("Textures/horn");
			HornEffect = new BasicEffect(graphicsDevice);
			HornEffect.Alpha = 1.0f;
			
			DrawLineEffect = new BasicEffect(graphicsDevice);
			DrawLineEffect.VertexColorEnabled = true;
		}
			
		/// <summary>
		/// Clears every cache first, so parts missing from the new model become null instead of
		/// keeping meshes from an earlier model. A mesh with no name takes the first non-empty name
		/// found by walking up its parent bones. When several meshes share a part name other than
		/// hull, the last one found is kept.
		/// </summary>
		void ReloadModel(Model model) 
		{
			MeshsHull.Clear();
			MeshBoom = MeshRudder = MeshMainsail = MeshJib = MeshGround = null;
			MeshSpinnaker = MeshGennaker = MeshBowsprit = null;
			BoneBoom = BoneJib = BoneRudder = BoneGennaker = null;
			
			foreach (var mesh in model.Meshes)
			{
				// A null name becomes empty so the bone walk below runs. The walk stops at the
				// first named ancestor; if there is none, the mesh matches no part.
				string name = mesh.Name ?? "";
				for (var bone = mesh.ParentBone; name == "" && bone != null; bone = bone.Parent)
					name = bone.Name ?? "";
				
				if (name == "hull") MeshsHull.Add(mesh);
				if (name == "rudder") MeshRudder = mesh;
				if (name == "boom") MeshBoom = mesh;
				if (name == "mainsail") MeshMainsail = mesh;
				if (name == "jib") MeshJib = mesh;
				if (name == "spinnaker") MeshSpinnaker = mesh;
				if (name == "gennaker") MeshGennaker = mesh;
				if (name == "bowsprit") MeshBowsprit = mesh;
				if (name == "ground") MeshGround = mesh;
			}
			// Pivot bones are matched by exact name. If a pivot is missing it stays null: the
			// lower chain loops in Draw then run to the root, and the pivot loop adds nothing.
			foreach (var bone in model.Bones)
			{
				if (bone.Name == "boomT") BoneBoom = bone;
				if (bone.Name == "jibT") BoneJib = bone;
				if (bone.Name == "rudderT") BoneRudder = bone;
				if (bone.Name == "gennakerT") BoneGennaker = bone;
			}
		}
		
		/// <summary>
		/// Rebuilds the caches from ModelVessel.Resource on every call. Without it, a replaced
		/// model resource would get its effects set in Draw while the meshes drawn would still come
		/// from the old cache.
		/// </summary>
		public void Update()
		{
				ReloadModel(ModelVessel.Resource);
		}
		
		/// <summary>
		/// Sets view, projection, lighting and texture on every mesh effect, then draws each part
		/// with its own world matrix. That matrix is the bone transforms below the part's pivot,
		/// then the part's animation (trim, flutter, hoist scale, rudder turn), then the pivot
		/// chain, then bodyMatrix. Race state overrides the hull colour in a fixed order, so later
		/// checks win: penalty red beats false-start yellow, which beats the match-result colours.
		/// Spars, rudder and bowsprit keep the caller's colour.
		/// </summary>
		public void Draw(
			Vessel vessel, Race.enMatchResult matchResult, bool bFalseStart,
			double animationTime,
			Vector3 colorHull,
			Vector3 colorMain,
			Vector3 colorSpinnaker,
			Matrix viewMatrix,
			Matrix projectionMatrix,
			GraphicsDevice graphicsDevice)
		{
			
			if (!Math3DHelper.ClipPointByCamera(vessel.Position.Translation, viewMatrix, projectionMatrix))
			    return;
			
			// Keeps the caller's colour for the spars and rudder. It is also compared later to
			// tell whether a state colour replaced the hull colour.
			var colorHullIdle = colorHull;
			
			if (matchResult == Race.enMatchResult.SLAVE)
				colorHull = Color.LightSalmon.ToVector3();
			
			if (matchResult == Race.enMatchResult.MASTER)
				colorHull = Color.LightGreen.ToVector3();
			
			if (bFalseStart)
				colorHull = Color.Yellow.ToVector3();
			
			if (vessel.RaceState.IsPenalted)
				colorHull = Color.Red.ToVector3();
			
			// One light direction is used for all parts; the sail passes below reverse it by trim
			// side.
			var lightDirection = new Vector3(-1.5f, 0.3f, -1);
			lightDirection.Normalize();
			
			// Heel is a roll about the model X axis applied before the vessel pose, so the boat
			// leans about its own axis. The 0.2 lift along Z comes after the pose, so it is in
			// world space.
			var bodyMatrix = Matrix.Identity;
			bodyMatrix *= Matrix.CreateRotationX((float)vessel.HeelingAngle);
			bodyMatrix *= vessel.Position;
			bodyMatrix *= Matrix.CreateTranslation(0, 0, 0.2f);
		

			// Shared effect state is reset on every frame because the part passes below change
			// DiffuseColor, light direction and TextureEnabled per mesh.
			foreach (var mesh in ModelVessel.Resource.Meshes)
			{
				foreach (BasicEffect effect in mesh.Effects)
				{
					effect.View = viewMatrix;
					effect.Projection = projectionMatrix;
					
					effect.DiffuseColor =  Vector3.One;
					effect.LightingEnabled = true;
					effect.DirectionalLight0.Enabled = true;
					effect.DirectionalLight0.Direction = lightDirection;
					effect.DirectionalLight0.SpecularColor = Color.Black.ToVector3(); //Меняем цвет, который создает блики на модели (когда стояло белым было ярко)
					effect.DirectionalLight0.DiffuseColor = Color.White.ToVector3();
					
					effect.Texture = VesselTexture.Resource;
					effect.TextureEnabled = true;
				}				
			}

			{
				// Sail trim is half the angle to wind. For example, a wind 1.2 rad off gives 0.6
				// rad of trim. When FreeSailsPosition is above 0.5, a flutter of 0.1 rad at 10
				// rad/s is added. The result is clamped to ±(π/2 − π/20) ≈ ±1.257 rad, and the jib
				// further to ±3π/20 ≈ ±0.471 rad.
				float angle = (float)vessel.AngleToWind / 2f;

				if (vessel.FreeSailsPosition > 0.5)
					angle += 0.1f * (float)Math.Sin(animationTime * 10); 

				angle = MathHelper.Clamp(angle, -(float)(MathHelper.Pi / 2 - MathHelper.Pi / 20), (float)(MathHelper.Pi / 2 - MathHelper.Pi / 20));
				float jibAngle = MathHelper.Clamp(angle, -(float)(MathHelper.Pi * 3 / 20), (float)(MathHelper.Pi * 3 / 20));

				// Belly depth grows from flat at zero trim to full depth at π/20 rad. For example,
				// a trim of 0.1 rad gives 0.1 / 0.157 ≈ 0.64.
				float bellyScale = Math.Abs(angle) / (float)(Math.PI / 20);
				bellyScale = MathHelper.Clamp(bellyScale, 0, 1);

				var mainsailRotation = Matrix.CreateRotationZ(angle);
				var jibRotation = Matrix.CreateRotationZ(jibAngle);
				// Picks which side the sail belly faces; the test is inverted when defaultLeftTack
				// is false. A trim of exactly 0 never mirrors.
				bool angleIsMirrored = angle < 0;
				if (!defaultLeftTack)
					angleIsMirrored = angle > 0;

				// The rudder turns about Z by the negated control angle.
				var rudderRotation = Matrix.CreateRotationZ(-(float)vessel.ControlState.RudderAngle);

				// Colour is split half into diffuse and half into emissive, so parts stay visible
				// on their unlit side.
				float diffuseFactor = 0.5f;
				float emissiveFactor = 0.5f;

				{
					foreach (var meshHull in MeshsHull)
					{
						var hullColor = colorHull;
						var hullMatrix = Matrix.Identity;
						// The bone chain is multiplied from child to root, which gives the mesh's
						// model-space transform before the body pose.
						for (var bone = meshHull.ParentBone; bone != null; bone = bone.Parent) hullMatrix *= bone.Transform;
						hullMatrix *= bodyMatrix;
						foreach (BasicEffect effect in meshHull.Effects)
						{
							effect.World = hullMatrix;
							effect.DiffuseColor = hullColor * diffuseFactor;
							effect.EmissiveColor = hullColor * emissiveFactor;

							// Any state colour switches the hull texture off so the flat colour
							// shows. The effect reset loop above turns texturing back on at the
							// next Draw.
							if (colorHull != colorHullIdle)
							{
							        effect.TextureEnabled = false;
							}
						}

						meshHull.Draw();
					}


					if (MeshMainsail != null)
					{
						var mainSailColor = colorMain;
						var meshMainsail = MeshMainsail;
						var sailMatrix = Matrix.Identity;
						// Collects the transforms below the boom pivot. Belly scale and mirroring
						// then act in pivot space before the trim rotation, so the sail swings
						// about the boom pivot together with the boom.
						for (var bone = meshMainsail.ParentBone; bone != BoneBoom && bone != null; bone = bone.Parent) sailMatrix *= bone.Transform;
						sailMatrix *= Matrix.CreateScale(1, bellyScale, 1);
						if (angleIsMirrored)
							sailMatrix *= Matrix.CreateScale(1, -1, 1);

						sailMatrix *= mainsailRotation;

						for (var bone = BoneBoom; bone != null; bone = bone.Parent) sailMatrix *= bone.Transform;
						sailMatrix *= bodyMatrix;
						foreach (BasicEffect effect in meshMainsail.Effects)
						{
							effect.World = sailMatrix;
							effect.DiffuseColor = mainSailColor * diffuseFactor;
							effect.EmissiveColor = mainSailColor * emissiveFactor;
							// The light is reversed when trim is zero or negative, so the lit face
							// follows the sail from side to side.
							effect.DirectionalLight0.Direction = angle > 0 ? lightDirection : -lightDirection;
							effect.TextureEnabled = true;
						}

						meshMainsail.Draw();
					}

					// The jib is hidden when SpinnakerPosition is exactly 1 and shrinks along Z as
					// the spinnaker rises. For example, a position of 0.3 leaves a Z scale of 0.7.
					if (MeshJib != null && vessel.SpinnakerPosition != 1)
					{
						var jibColor = colorSpinnaker;
						var meshJib = MeshJib;
						var jibMatrixScale = 1 - (float)vessel.SpinnakerPosition;
						var jibMatrix = Matrix.Identity;
						for (var bone = meshJib.ParentBone; bone != BoneJib && bone != null; bone = bone.Parent) jibMatrix *= bone.Transform;
						jibMatrix *= Matrix.CreateScale(1, bellyScale, jibMatrixScale);

						if (angleIsMirrored)
							jibMatrix *= Matrix.CreateScale(1, -1, 1);

						jibMatrix *= jibRotation;

						for (var bone = BoneJib; bone != null; bone = bone.Parent) jibMatrix *= bone.Transform;
						jibMatrix *= bodyMatrix;
						foreach (BasicEffect effect in meshJib.Effects)
						{
							effect.World = jibMatrix;
							effect.DiffuseColor = jibColor * diffuseFactor;
							effect.EmissiveColor = jibColor * emissiveFactor;
							effect.DirectionalLight0.Direction = angle > 0 ? lightDirection : -lightDirection;
							effect.TextureEnabled = true;
						}

						meshJib.Draw();
					}

					// The spinnaker faces opposite the wind: angle to wind plus π, wrapped, then a
					// slow 0.05 rad sway, then clamped to ±π/4. For example, a wind angle of 3.0
					// rad gives 3.0 + π, which wraps to about −0.14 rad.
					if (MeshSpinnaker != null && vessel.SpinnakerPosition != 0)
					{
						var kiteColor = colorSpinnaker;
						var meshKite = MeshSpinnaker;
						float kiteAngle = (float)vessel.AngleToWind + MathHelper.Pi;
						kiteAngle = MathHelper.WrapAngle(kiteAngle);
						kiteAngle += 0.05f * (float)Math.Sin(animationTime * 2); 
						kiteAngle = MathHelper.Clamp(kiteAngle, -(float)(MathHelper.Pi / 4), (float)(MathHelper.Pi / 4));
						var kiteMatrix = Matrix.CreateRotationZ(kiteAngle);
						float kiteSquize = 1;
						if (vessel.FreeSailsPosition > 0.5)
						{
							// 1 + 0.1·sin is clamped to at most 1, so the flutter only squeezes.
							// It reaches 0.9 at the trough and stays at 1 through the positive
							// half-cycle.
							kiteSquize = 1 + 0.1f * (float)Math.Sin(animationTime * 60); 
							kiteSquize = MathHelper.Clamp(kiteSquize, 0, 1);
						}
						// The hoist fraction scales Y and Z; the kite has no pivot bone, so the
						// scale and rotation apply before the whole bone chain.
						var kiteUp = (float)vessel.SpinnakerPosition;
						kiteMatrix = Matrix.CreateScale(kiteSquize, kiteUp, kiteUp) * kiteMatrix;
						var treeMatrix = Matrix.Identity;
						treeMatrix *= kiteMatrix;
						for (var bone = meshKite.ParentBone; bone != null; bone = bone.Parent) treeMatrix *= bone.Transform;
						treeMatrix *= bodyMatrix;
						foreach (BasicEffect effect in meshKite.Effects)
						{
							effect.World = treeMatrix;
							effect.DiffuseColor = kiteColor * diffuseFactor;
							effect.EmissiveColor = kiteColor * emissiveFactor;
							effect.DirectionalLight0.Direction = angle > 0 ? lightDirection : -lightDirection;
							effect.TextureEnabled = false;
						}

						meshKite.Draw();
					}

					// The gennaker's mirroring is the reverse of the other sails: it flips when
					// angleIsMirrored is false. Its hoist and flutter scale apply inside its pivot
					// bone, with no rotation.
					if (MeshGennaker != null && vessel.SpinnakerPosition != 0)
					{
						var genColor = colorSpinnaker;
						var meshGen = MeshGennaker;
						float genSquizyWave = 1;
						if (vessel.FreeSailsPosition > 0.5)
						{
							genSquizyWave = 1 + 0.1f * (float)Math.Sin(animationTime * 60); 
							genSquizyWave = MathHelper.Clamp(genSquizyWave, 0, 1);
						}
						var genSquize = (float)vessel.SpinnakerPosition;					
						var genMatrix = Matrix.CreateScale(genSquizyWave, genSquize, genSquize);
						var treeMatrix = Matrix.Identity;
						for (var bone = meshGen.ParentBone; bone != BoneGennaker && bone != null; bone = bone.Parent) treeMatrix *= bone.Transform;
						if (!angleIsMirrored)
							treeMatrix *= Matrix.CreateScale(1, -1, 1);
						treeMatrix *= genMatrix;
						for (var bone = BoneGennaker; bone != null; bone = bone.Parent) treeMatrix *= bone.Transform;
						treeMatrix *= bodyMatrix;
						foreach (BasicEffect effect in meshGen.Effects)
						{
							effect.World = treeMatrix;
							effect.DiffuseColor = genColor * diffuseFactor;
							effect.EmissiveColor = genColor * emissiveFactor;
							effect.DirectionalLight0.Direction = angle > 0 ? lightDirection : -lightDirection;
						}

						meshGen.Draw();
					}

					// The bowsprit shows only while the spinnaker position is nonzero, and it uses
					// the caller's unmodified hull colour.
					if (MeshBowsprit != null && vessel.SpinnakerPosition != 0)
					{
						var bowsColor = colorHullIdle;
						var meshBow = MeshBowsprit;
						var treeMatrix = Matrix.Identity;
						for (var bone = meshBow.ParentBone; bone != null; bone = bone.Parent) treeMatrix *= bone.Transform;
						treeMatrix *= bodyMatrix;
						foreach (BasicEffect effect in meshBow.Effects)
						{
							effect.World = treeMatrix;
							effect.DiffuseColor = bowsColor * diffuseFactor;
							effect.EmissiveColor = bowsColor * emissiveFactor;
						}

						meshBow.Draw();
					}

					// The boom takes the same trim rotation about its pivot as the mainsail, but
					// without belly scale or mirroring.
					if (MeshBoom != null)
					{
						var boomColor = colorHullIdle;
						var meshBoom = MeshBoom;
						var boomMatrix = Matrix.Identity;
						for (var bone = meshBoom.ParentBone; bone != BoneBoom && bone != null; bone = bone.Parent) boomMatrix *= bone.Transform;
						boomMatrix *= mainsailRotation;
						for (var bone = BoneBoom; bone != null; bone = bone.Parent) boomMatrix *= bone.Transform;
						boomMatrix *= bodyMatrix;
						foreach (BasicEffect effect in meshBoom.Effects)
						{
							effect.World = boomMatrix;
							effect.DiffuseColor = boomColor * diffuseFactor;
							effect.EmissiveColor = boomColor * emissiveFactor;
						}

						meshBoom.Draw();
					}

					if (MeshRudder != null)
					{
						var rudderColor = colorHullIdle;
						var meshRudder = MeshRudder;
						var rudderMatrix = Matrix.Identity;
						for (var bone = meshRudder.ParentBone; bone != BoneRudder && bone != null; bone = bone.Parent) rudderMatrix *= bone.Transform;
						rudderMatrix *= rudderRotation;
						for (var bone = BoneRudder; bone != null; bone = bone.Parent) rudderMatrix *= bone.Transform;
						rudderMatrix *= bodyMatrix;
						foreach (BasicEffect effect in meshRudder.Effects)
						{
							effect.World = rudderMatrix;
							effect.DiffuseColor = rudderColor * diffuseFactor;
							effect.EmissiveColor = rudderColor * emissiveFactor;
						}

						meshRudder.Draw();
					}
				}
			}
		}
		
		/// <summary>
		/// Draws each wake as half-transparent black triangles. Each triangle is centred on
		/// wave.Point, with corners at wave.Direction scaled by 0.30 and rotated by 0°, 120° and
		/// 240°. index / 2 selects the point and index % 2 is passed as the second selector. Each
		/// wave gets its own draw call, reusing the same vertex array.
		/// </summary>
		public void DrawBoatWaves(
			Vessel vessel,
			double animationTime,
			Matrix viewMatrix,
			Matrix projectionMatrix,
			GraphicsDevice graphicsDevice)
		{
			
			
			if (!Math3DHelper.ClipPointByCamera(vessel.Position.Translation, viewMatrix, projectionMatrix))
			    return;
			
			foreach (var wave in vessel.BoatWaves)
			{
				int count = wave.Count;
				if (count < 1) continue;
				// Each wave point becomes one triangle of 3 vertices on each side of the boat, so at
				// most 32 points fit in the 192-vertex buffer.
				count = Math.Min(count, boatWaveVerts.Length / 6);
				float startDeform = 0.30f;
				var rotationLeft = Matrix.CreateRotationZ(MathHelper.TwoPi / 3);
				var rotationRight = Matrix.CreateRotationZ(MathHelper.TwoPi * 2 / 3);
				for (int index = 0; index < count * 2; index++)
				{
					var p1 = wave.Point((float)animationTime, index / 2, index % 2);
					var p2 = wave.Direction((float)animationTime, index / 2, index % 2) * startDeform;

					boatWaveVerts[index * 3].Position = p1 + p2;
					boatWaveVerts[index * 3 + 1].Position = p1 + Vector3.Transform(p2, rotationLeft);
					boatWaveVerts[index * 3 + 2].Position = p1 + Vector3.Transform(p2, rotationRight);
				}

				boatWaveEffect.World = Matrix.Identity;
				boatWaveEffect.View = viewMatrix;
				boatWaveEffect.Projection = projectionMatrix;
				boatWaveEffect.DiffuseColor = Color.Black.ToVector3();
				boatWaveEffect.Alpha = 0.5f;
				boatWaveEffect.CurrentTechnique.Passes[0].Apply();
				// The primitive count is in triangles, so it is count * 2 for the 6 · count
				// vertices written above.
				graphicsDevice.DrawUserPrimitives(
					PrimitiveType.TriangleList,
					boatWaveVerts,
					0, count * 2);
			}
		}
		
		/// <summary>
		/// Draws the ground mesh with its own texture and lighting off. It uses the vessel pose
		/// without the heel and lift that Draw adds, so it does not tilt with the hull.
		/// </summary>
		public void DrawAO(
			Vessel vessel,
			GameTime animationTime,
			Matrix viewMatrix,
			Matrix projectionMatrix,
			GraphicsDevice graphicsDevice)
		{
			
			if (!Math3DHelper.ClipPointByCamera(vessel.Position.Translation, viewMatrix, projectionMatrix))
			    return;
			
			var bodyMatrix = Matrix.Identity;
			bodyMatrix *= vessel.Position;
			
			
			if (MeshGround != null)
			{
				var meshGround = MeshGround;
				var GroundMatrix = Matrix.Identity;
				for (var bone = meshGround.ParentBone; bone != null; bone = bone.Parent) GroundMatrix *= bone.Transform;
				GroundMatrix *= bodyMatrix;
				foreach (BasicEffect effect in meshGround.Effects)
				{
					effect.World = GroundMatrix;
					effect.View = viewMatrix;
					effect.Projection = projectionMatrix;
								
					effect.DiffuseColor = Vector3.One;
					effect.EmissiveColor = Vector3.Zero;
					effect.LightingEnabled = false;
					effect.Texture = GroundTexture;
					effect.TextureEnabled = true;
				}

				meshGround.Draw();
			}
		}
		
		/// <summary>
		/// Turns the vessel's wind-shadow samples into a textured ribbon. Each sample gives two
		/// edge vertices at its centre ± (DX, DY). Texture V is its Time divided by
		/// WindShadowCacheTime, clamped to 0..1. Neighbouring pairs form a quad of two triangles.
		/// At least two samples are needed, and at most 64 are used.
		/// </summary>
		public void DrawWindShadow(
			Vessel vessel,
			GameTime animationTime,
			Matrix viewMatrix,
			Matrix projectionMatrix,
			GraphicsDevice graphicsDevice)
		{
			var count = vessel.WindShadow.Count;
			
			if (count < 2) 
				return;
				
			count = Math.Min(count, windShadowVerts.Length / 2);
			
			for (int i = 0; i < count; i++)
			{
				var shadowItem = vessel.WindShadow[i];
				var width = 1f;
				
				var time = shadowItem.Time / (float)vessel.Settings.WindShadowCacheTime;
				time = MathHelper.Clamp(time, 0, 1);
				
				windShadowVerts[i * 2].Position = new Vector3(shadowItem.X + shadowItem.DX * width, shadowItem.Y + shadowItem.DY * width, 0);
				windShadowVerts[i * 2].TextureCoordinate = new Vector2(0, time);
				windShadowVerts[i * 2].Color = HudColors.WindShadow;

				windShadowVerts[i * 2 + 1].Position = 
					new Vector3(shadowItem.X - shadowItem.DX * width, shadowItem.Y - shadowItem.DY * width, 0);
				windShadowVerts[i * 2 + 1].TextureCoordinate = new Vector2(1, time);
				windShadowVerts[i * 2 + 1].Color = HudColors.WindShadow;				
				
				// The blow-up tint is blended by |BlowUpBorder| and applied only to the edge
				// picked by its sign. For example, −0.5 tints the second vertex halfway, and zero
				// leaves both edges plain.
				var blowUpColor = Color.Lerp(HudColors.WindShadow, HudColors.WindShadowBlowUp, Math.Abs(shadowItem.BlowUpBorder));
				if (shadowItem.BlowUpBorder > 0) windShadowVerts[i * 2].Color = blowUpColor;
				else if (shadowItem.BlowUpBorder < 0) windShadowVerts[i * 2 + 1].Color = blowUpColor;

				// Indices are written only for samples that have a successor. Quad i uses vertices
				// 2i to 2i+3; for example, i = 0 gives triangles (0,1,2) and (2,1,3).
				if (i < count - 1)
				{
					windShadowIndexes[6 * i] = (short)(i * 2);
					windShadowIndexes[6 * i + 1] = (short)(i * 2 + 1);
					windShadowIndexes[6 * i + 2] = (short)(i * 2 + 2);

					windShadowIndexes[6 * i + 3] = (short)(i * 2 + 2);
					windShadowIndexes[6 * i + 4] = (short)(i * 2 + 1);
					windShadowIndexes[6 * i + 5] = (short)(i * 2 + 3);
				}
			}
			
			windShadowEffect.TextureEnabled = true;
			windShadowEffect.VertexColorEnabled = true;
			windShadowEffect.World = Matrix.Identity;
			windShadowEffect.View = viewMatrix;
			windShadowEffect.Projection = projectionMatrix;
			
			windShadowEffect.CurrentTechnique.Passes[0].Apply();
			
			// Draws (count − 1) quads of two triangles each over the count * 2 vertices just
			// written.
			graphicsDevice.DrawUserIndexedPrimitives(
				PrimitiveType.TriangleList, 
				windShadowVerts, 
				0, count * 2,
				windShadowIndexes,
				0, (count - 1) * 2);
		}
		
		/// <summary>
		/// Plots the polar speed curve around the vessel for the current wind. For each of 181
		/// angles from 0 to π (negated when AngleToWind is negative), it asks Polars for the force
		/// at that heading. It converts the force to speed as sqrt(force / HullDragFactor) and
		/// places a vertex at that radius times 5. The curve is then rotated to the wind bearing
		/// and centred on the vessel.
		/// </summary>
		public void DrawPolar(
			Vessel vessel,
			WindGrid windGrid,
			GameTime animationTime,
			Matrix viewMatrix,
			Matrix projectionMatrix,
			GraphicsDevice graphicsDevice)
		{
			var wind = vessel.WindAtPoint; 
			// DebugWindSpeed is clamped to 0.001..100 before scaling, so a zero setting does not
			// zero the wind.
			wind *= MathHelper.Clamp((float)vessel.DebugWindSpeed, 0.001f, 100);
			float speedWind = wind.Length();
			// Bearing used to rotate the curve; it is zero when the wind vector points along −Y.
			double angleToWind = Math.Atan2(wind.X, -wind.Y);
			enSails sailState = enSails.None;
			// The spinnaker polar is used once the spinnaker is more than half hoisted.
			if (vessel.SpinnakerPosition <= 0.5)
				sailState = enSails.MainJib;
			else
				sailState = enSails.Spinnaker;
			
			double polarAngle = Math.PI;
			if (vessel.AngleToWind < 0)
				polarAngle = -polarAngle;

			float polarScale = 5;
			for (int i = 0; i < polarVerts.Count(); i++)
			{
				// For example, i = 90 of 180 gives a = ±π/2.
				var a =   polarAngle * i / (polarVerts.Count() - 1);
				a = MathHelper.WrapAngle((float)a);
				double f = vessel.Polars.GetForceOfWind(vessel.Settings.HullDragFactor, MathHelper.ToDegrees((float)a),
				                                        speedWind, sailState);
				float speed = (float)Math.Sqrt(f / vessel.Settings.HullDragFactor);
				polarVerts[i].Position.X = (float)Math.Sin(a) * speed * polarScale;
				polarVerts[i].Position.Y = (float)Math.Cos(a) * speed * polarScale;
				polarVerts[i].Position.Z = 0;
				// The vertex within π/120 rad (1.5°) of the current heading is white; all others
				// are black.
				if (Math.Abs(vessel.AngleToWind - a) < Math.PI / 120)
					polarVerts[i].Color = Color.White;
				else
					polarVerts[i].Color = Color.Black;
			}
			
			int segmentCount = 0;
			// Keeps a segment only when both ends are at least 0.1 from the centre and within 10%
			// of each other's radius. This drops near-zero speeds and sudden jumps. For example,
			// radii 4.0 and 3.5 give 0.875, so that segment is skipped.
			for (short i = 0; i < polarVerts.Count() - 1; i++)
			{
				var v1 = polarVerts[i].Position.Length();
				var v2 = polarVerts[i + 1].Position.Length();
				if (v1 < 0.1 || v2 < 0.1) continue;
				if (v1 / v2 < 0.9f || v2 / v1 < 0.9f) continue;
				polarInds[segmentCount * 2] = i;
				polarInds[segmentCount * 2 + 1] = (short)(i + 1);
				segmentCount++;
			}
			
			if (segmentCount > 0)
			{
				polarEffect.World = Matrix.Identity;
				polarEffect.World *= Matrix.CreateRotationZ((float)angleToWind);
				polarEffect.World *= Matrix.CreateTranslation(vessel.Position.Translation);
				polarEffect.View = viewMatrix;
				polarEffect.Projection = projectionMatrix;
			
				polarEffect.CurrentTechnique.Passes[0].Apply();
			
				graphicsDevice.DrawUserIndexedPrimitives(
					PrimitiveType.LineList, 
					polarVerts, 
					0, polarVerts.Count(),
					polarInds,
					0, segmentCount);
			}
		}
		
		/// <summary>
		/// Draws a line at the stern. The unit segment is scaled by length clamped to 1–1.5 hull
		/// lengths, moved to HullStern in model space, then placed by the vessel pose. For example,
		/// hull length 4 and length 10 give 6, so the line spans 12 along model Y.
		/// </summary>
		public void DrawSternLine(
			Vessel vessel,
			double length,
			Color color,
			GameTime animationTime,
			Matrix viewMatrix,
			Matrix projectionMatrix,
			GraphicsDevice graphicsDevice)
		{
			var decl = World.VesselModelDeclaration;
			length = Math.Min(length, decl.HullLength * 1.5);
			length = Math.Max(length, decl.HullLength * 1);
			sternLineEffect.World = Matrix.Identity;
			sternLineEffect.World *= Matrix.CreateScale((float)length);
			sternLineEffect.World *= Matrix.CreateTranslation(decl.HullStern);
			sternLineEffect.World *= vessel.Position;
			sternLineEffect.View = viewMatrix;
			sternLineEffect.Projection = projectionMatrix;
			sternLineEffect.VertexColorEnabled = false;
			sternLineEffect.DiffuseColor = color.ToVector3();
			sternLineEffect.CurrentTechnique.Passes[0].Apply();
			
			// Two vertices divided by two gives a single line.
			graphicsDevice.DrawUserPrimitives(
				PrimitiveType.LineList,
				sternLineVerts,
				0, sternLineVerts.Count() / 2);
		}
		
		/// <summary>
		/// Outlines the safe-leeward zone as a kite shape. The path runs from the vessel to a side
		/// point on the circle, to its far point along the vessel-to-centre direction, to the other
		/// side point, and back. side is perpendicular to dir in the XY plane. The grey level is
		/// SafeLeewardPower.
		/// </summary>
		public void DrawSafeLeeward(
			Vessel vessel,
			Matrix viewMatrix,
			Matrix projectionMatrix,
			GraphicsDevice graphicsDevice)
		{
			var position = vessel.GetPosition();
			var center = vessel.SafeLeewardCenter;
			var dir = center - position;
			dir.Normalize();
			var side = new Vector3(dir.Y, - dir.X, 0);
			var radius = vessel.SafeLeewardRadius;
			safeLeewardVerts[0].Position = position;
			safeLeewardVerts[1].Position = center + (float)radius * side;
			safeLeewardVerts[2].Position = center + (float)radius * dir;
			safeLeewardVerts[3].Position = center - (float)radius * side;
			safeLeewardVerts[4].Position = position;
			
			// The vertices are refreshed before this check, but nothing is drawn when the power is
			// zero.
			if (vessel.SafeLeewardPower == 0) return;
			
			var color = new Vector3((float)vessel.SafeLeewardPower);
			
			safeLeewardEffect.World = Matrix.Identity;
			safeLeewardEffect.View = viewMatrix;
			safeLeewardEffect.Projection = projectionMatrix;
			safeLeewardEffect.VertexColorEnabled = false;
			safeLeewardEffect.DiffuseColor = color;
			safeLeewardEffect.CurrentTechnique.Passes[0].Apply();
			
			graphicsDevice.DrawUserPrimitives(
				PrimitiveType.LineStrip,
				safeLeewardVerts,
				0, safeLeewardVerts.Count() - 1);
		}
		
		 /// <summary>
		 /// Quad of size 2.5, reused for every horn draw.
		 /// </summary>
		 Quad HornQuad = new Quad(2.5f);
		/// <summary>
		/// Draws only when IsHorn is set. The world matrix keeps only the vessel's translation, so
		/// the textured quad does not turn with the hull.
		/// </summary>
		public void DrawHorn(
			Vessel vessel,
			GameTime animationTime,
			Matrix viewMatrix,
			Matrix projectionMatrix,
			GraphicsDevice graphicsDevice)
		{
			if (!vessel.IsHorn)
				return;
			
			var w = Matrix.Identity;
			w.Translation = vessel.Position.Translation;
			HornEffect.World = w;
			HornEffect.View = viewMatrix;
			HornEffect.Projection = projectionMatrix;
			HornEffect.Texture = HornTexture;
			HornEffect.TextureEnabled = true;
			HornEffect.CurrentTechnique.Passes[0].Apply();
			
			HornQuad.Draw(graphicsDevice);
		}
		
		/// <summary>
		/// Two segments from the vessel origin, red first and then green.
		/// </summary>
		VertexPositionColor[] ProperCourseLines = new VertexPositionColor[4];
		/// <summary>
		/// Draws the two bounds of ProperCourseInterval as 20-unit rays from the vessel. Each ray
		/// is unit Y rotated about Z by the negated X or Y component. Scale is applied before
		/// translation, so the rays lengthen without moving their origin.
		/// </summary>
		public void DrawProperCourse(
			Vessel vessel,
			Matrix viewMatrix,
			Matrix projectionMatrix,
			double zoom,
			GraphicsDevice graphicsDevice)
		{
			var cw = Vector3.TransformNormal(Vector3.UnitY, Matrix.CreateRotationZ(-(float)vessel.ProperCourseInterval.X));
			var ccw = Vector3.TransformNormal(Vector3.UnitY, Matrix.CreateRotationZ(-(float)vessel.ProperCourseInterval.Y));
			
			Color redColor = new Color(255, 0, 0), greenColor = new Color(0, 255, 0);
			ProperCourseLines[0] = new VertexPositionColor(Vector3.Zero, redColor);
			ProperCourseLines[1] = new VertexPositionColor(cw, redColor);
			
			ProperCourseLines[2] = new VertexPositionColor(Vector3.Zero, greenColor);
			ProperCourseLines[3] = new VertexPositionColor(ccw, greenColor);
			
			float lineLength = 20;
			DrawLineEffect.World = Matrix.CreateTranslation(vessel.Position.Translation);
			DrawLineEffect.World = Matrix.CreateScale(lineLength) * DrawLineEffect.World;
			DrawLineEffect.Projection = projectionMatrix;
			DrawLineEffect.View = viewMatrix;
			
			foreach (EffectPass pass in DrawLineEffect.CurrentTechnique.Passes)
			{
				pass.Apply();
				graphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, ProperCourseLines, 0, 2);
			}
		}
		
		/// <summary>
		/// Grows to fit the vessel's collision points and never shrinks; it starts with room for 8.
		/// </summary>
		VertexPositionColor[] CollisionPoints = new VertexPositionColor[8];
		/// <summary>
		/// Draws the collision points in yellow as segments between consecutive pairs (0–1, 2–3, …)
		/// in the vessel's model space, placed by vessel.Position. With an odd count, integer
		/// division leaves the last point undrawn.
		/// </summary>
		public void DrawCollisionPoints(
			Vessel vessel,
			Matrix viewMatrix,
			Matrix projectionMatrix,
			GraphicsDevice graphicsDevice)
		{
			if (vessel.CollisionPoints.Count == 0) return;
			if (CollisionPoints.Length < vessel.CollisionPoints.Count) CollisionPoints = new VertexPositionColor[vessel.CollisionPoints.Count];
			for (int i = 0; i < vessel.CollisionPoints.Count; i++)
			{
				CollisionPoints[i].Position = vessel.CollisionPoints[i];
				CollisionPoints[i].Color = new Color(255, 255, 0);
			}
			DrawLineEffect.World = vessel.Position;
			DrawLineEffect.Projection = projectionMatrix;
			DrawLineEffect.View = viewMatrix;
			
			foreach (EffectPass pass in DrawLineEffect.CurrentTechnique.Passes)
			{
				pass.Apply();
				graphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, CollisionPoints, 0, vessel.CollisionPoints.Count / 2);
			}
			
		}
	}
}
