/*
 * Slides a group vertically between a collapsed Y and an expanded Y. The position is driven by an
 * expansion coefficient clamped to 0..1, and every assignment of the coefficient recomputes Y.
 * State reports the coefficient as collapsed, expanded or in between.
 */
using Microsoft.Xna.Framework;
using JalroTo.MG.Hud.Elements;

namespace JalroTo.MG.Hud.HudElements
{
    public class PanelElement : GroupElement
    {
        private float collapsedY;
        private float expandedY;

        public float CollapsedY
        {
            get { return collapsedY; }
        }

        public PanelElement(HudRenderInfo hudRenderInfo) : base(hudRenderInfo)
        {
            // Both limits are still 0 here, so Y stays 0 until SetPanelSizes is called and the
            // coefficient is assigned again.
            PanelExpandCoeff = 0; // collapsed
        }

        /// <summary>
        /// Only stores the limits and does not move the panel. Assign PanelExpandCoeff afterwards
        /// to reposition it.
        /// </summary>
        public void SetPanelSizes(float collapsedY, float expandedY)
        {
            this.collapsedY = collapsedY;
            this.expandedY = expandedY;
        }

        public float MoveInterval
        {
            // For example, collapsed 100 and expanded 40 give 60.
            get { return collapsedY - expandedY; }
        }

        /// <summary>
        /// 0 - collapsed
        /// 1 - expanded
        /// </summary>
        public virtual float PanelExpandCoeff
        {
            get { return _panelExpandCoeff; }
            set
            {
                _panelExpandCoeff = MathHelper.Clamp(value, 0, 1);
                // Linear interpolation: with collapsed 100, expanded 40 and coefficient 0.5, Y =
                // 100 - 60 * 0.5 = 70.
                Y = collapsedY - (collapsedY - expandedY) * _panelExpandCoeff;
            }
        }

        public enum PanelState
        {
            Collapsed,
            Beetween,
            Expanded
        }

        public PanelState State
        {
            get
            {
                // Because of the clamp, only exact 0 or 1 count as the end states. Any value in
                // between means the panel is mid-way.
                if (PanelExpandCoeff <=0)
                {
                    return PanelState.Collapsed;
                }
                if (PanelExpandCoeff >= 1)
                {
                    return PanelState.Expanded;
                }
                return PanelState.Beetween;
            }
        }

        float _panelExpandCoeff;
    }
}
