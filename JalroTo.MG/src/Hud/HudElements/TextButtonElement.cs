/*
 * Wraps a model as the button background and a text element as its label, forwarding colour, alpha
 * and text to them.
 */
using Microsoft.Xna.Framework;
using JalroTo.MG.Hud.Elements;

namespace JalroTo.MG.Hud.HudElements
{
    using JalroTo.MG.Input;

    public class TextButtonElement : GroupElement
    {
        public TextButtonElement(
            HudRenderInfo renderInfo,
            ModelElement buttonModel,
            TextElement buttonText) : base(renderInfo)
        {
            this.buttonModel = buttonModel;
            this.buttonText = buttonText;
        }

        private readonly ModelElement buttonModel;
        private readonly TextElement buttonText;

        /// <summary>
        /// The properties read and write the given elements directly, so the button keeps no state
        /// of its own and changes made on either side are seen by the other.
        /// </summary>
        public Vector3 BackgroundColor
        {
            get { return buttonModel.DiffuseColor; }
            set { buttonModel.DiffuseColor = value; }
        }

        public float BackgroundAlpha
        {
            get { return buttonModel.Alpha; }
            set { buttonModel.Alpha = value; }
        }

        public string Text
        {
            get { return buttonText.Text; }
            set { buttonText.Text = value; }
        }
    }
}
