/*
 * Abstract base for HUD controls; the protected constructor lets only subclasses create instances.
 */
using Microsoft.Xna.Framework;

namespace JalroTo.MG.Hud.Controls
{
    public abstract class ControlBase
    {
        protected ControlBase()
        {
        }


    }
}
