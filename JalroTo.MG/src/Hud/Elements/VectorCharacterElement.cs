/*
 * Shows one character from a shared font model by letting the base model element draw only the
 * mesh named after that character. Setting Char picks the mesh, and FilterMesh accepts only that
 * mesh.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Hud;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Input;
using Microsoft.Xna.Framework.Input;

namespace JalroTo.MG.Hud.Elements
{
    public class VectorCharacterElement : ModelElement
    {
        private const string Prefix = "symbol_";
        private string _char;
        private string meshNameToTest;

        public VectorCharacterElement(HudRenderInfo hudRenderInfo, Model fontModel) : base(hudRenderInfo, fontModel)
        {
            // The bounding box is a unit square centred on the element origin, from -0.5 to 0.5 on
            // each axis.
            BoundingBox = new Helpers.Aabb2(-0.5f, -0.5f, 0.5f, 0.5f);
        }

        public string Char { 
            get{ return _char;}
            // Setting Char to "A" makes FilterMesh accept only a mesh named "symbol_A".
            set { _char = value; meshNameToTest = Prefix + value; }
        }

         protected override bool FilterMesh(ModelMesh mesh)
         {         
             return mesh.Name == meshNameToTest;
         }
    }


}
