/*
 * Drawable door whose ClassName "door" lets House.getObjList find it.
 */
using ScenseBase;

namespace CXMTDOOR
{
    public class DOOR : DrawObject
    {
        public int N_wdoorid = 0;

        public DOOR(Scene sc, string name)
            : base(sc, name)
        {
            ClassName = "door";
        }
    }
}
