// Stand-in for the CAD host's drawing database (not rebuilt): a text style's font.
namespace NordaRia.GraphicsInterface
{
    public partial struct FontDescriptor
    {
        public string TypeFace;
        public bool Bold, Italic;
        public int CharacterSet, PitchAndFamily;

        public FontDescriptor(string typeFace, bool bold, bool italic, int characterSet, int pitchAndFamily)
        {
            TypeFace = typeFace; Bold = bold; Italic = italic; CharacterSet = characterSet; PitchAndFamily = pitchAndFamily;
        }
    }
}
