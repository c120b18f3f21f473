/*
 * An arrow model whose rotation follows a transition value from 0 to 1, turning half a turn
 * between its down and up states.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Helpers;
using JalroTo.MG.Hud.Elements;

namespace JalroTo.MG.Hud.HudElements
{
    /// <summary>
    /// Это стрелочка у выкидывашки - вниз/вверх
    /// </summary>
    public class CollapsePanelArrow : ModelElement
    {
        public CollapsePanelArrow(HudRenderInfo hudRenderInfo, ContentManager content)
            : base(hudRenderInfo, content.Load<Model>("Models/topCollapseArrow"))
        {
            // Centred on the origin so that ModelElement's rotation turns the arrow about its
            // middle.
            this.BoundingBox = new Aabb2(-0.5f, -0.312489f, 0.5f, 0.312489f);
        }

        private float down2UpTransition;

        public float Down2UpTransition
        {
            get
            {
                return down2UpTransition;
            }
            set
            {
                down2UpTransition = MathHelper.Clamp(value, 0, 1);
                // 0 gives no rotation, 1 gives a half turn (pi) and 0.5 a quarter turn. Values out
                // of range are clamped first.
                this.Rotation = (float)Math.PI * down2UpTransition;
            }
        }
    }
}
