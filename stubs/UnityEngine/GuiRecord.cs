// Stand-in for the Unity engine: GuiRecord, one drawn control of the GUI pass (what the screen would show).
namespace UnityEngine
{
    public class GuiRecord
    {
        public string Kind;      // Button, Label, Box, Texture, Toggle, Slider, TextField, PasswordField
        public string Text;
        public string Texture;   // texture name
        public Rect Rect;        // screen GUI coords after GUI.matrix, groups and scroll views
        public int Depth;        // GUI.depth when drawn
        public bool Hit;         // clicked (Button, Toggle), taken pointer (Slider), focused (text fields)
        public float Value;      // Slider value, Toggle 1/0
    }
}
