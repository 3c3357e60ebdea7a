/*
 * Core model types: the mouse and hit enums, a mutable float point, the hit result record, and the
 * base classes for tools (operates) and drawable objects. An operate registers itself in its Scene
 * by name when it is constructed, and the Scene forwards mouse input to the current one. Drawable
 * objects carry an id, a name and a selection flag. They also offer virtual hooks for drawing,
 * hit-testing, moving and XML, which do nothing or return an empty result here.
 */
using System.Drawing;
using System.Xml;
using CXML_XMLHelper;

namespace ScenseBase
{
    public enum MOUSE_TYPE { MOUSE_LEFT_DOWN, MOUSE_MOVE, MOUSE_LEFT_UP }

    public enum HIT_STATE { NONE, ELEMENT }

    public enum Object_Type { CompseGroup }

    /// <summary>
    /// PointH is a class, not a struct, so objects that share one PointH instance see each other's
    /// changes.
    /// </summary>
    public class PointH
    {
        public float X;
        public float Y;

        /// <summary>
        /// Leaves both coordinates at 0, which is the value PointTool.getPoint returns on bad
        /// input.
        /// </summary>
        public PointH()
        {
        }

        public PointH(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static implicit operator PointF(PointH p)
        {
            return new PointF(p.X, p.Y);
        }
    }

    public class Hitinfo
    {
        /// <summary>
        /// Scene.isHit accepts a result only when this is set, and marks this object selected when
        /// asked to.
        /// </summary>
        public DrawObject m_hitobject;
        public HIT_STATE m_hitstate = HIT_STATE.NONE;
        public PointH m_hitpoint;
    }

    public class BaseOperate
    {
        public Scene m_scene;

        public BaseOperate(Scene sc, string name)
        {
            m_scene = sc;
            // Registering under name lets Scene.open map an XML class attribute plus "Operate" to
            // this instance. A later operate with the same name replaces the earlier one.
            if (sc != null)
            {
                sc.m_operates[name] = this;
            }
        }

        public virtual void OnBeginOp()
        {
        }

        public virtual DrawObject instanceobject()
        {
            return null;
        }

        public virtual void mousedown(MOUSE_TYPE mousetype, int x, int y)
        {
        }

        public virtual void mousemove(MOUSE_TYPE mousetype, int x, int y)
        {
        }

        public virtual void mouseup(MOUSE_TYPE mousetype, int x, int y)
        {
        }

        public virtual void ActCommand(string strcommand)
        {
        }

        public virtual void SetCengJi(int i)
        {
        }
    }

    public class DrawObject
    {
        public Scene m_scene;
        public Graphics m_g;
        public string ClassName = "";
        public string m_name;
        /// <summary>
        /// 0 means unassigned; Scene.addObject then gives the object the next free id.
        /// </summary>
        public int m_id = 0;
        public bool m_selected = false;
        Object_Type m_type;

        public DrawObject(Scene sc, string name)
        {
            m_scene = sc;
            m_name = name;
        }

        public void settype(Object_Type type)
        {
            m_type = type;
        }

        public int getObjectID()
        {
            return m_id;
        }

        public bool isSelected()
        {
            return m_selected;
        }

        public void unSelected()
        {
            m_selected = false;
        }

        public void LoadBaseXml(XmlElement e)
        {
            // Absent attributes keep the current id and name, so values set in the constructor act
            // as defaults.
            XMLHelper.New_GetXmlAttract(e, "id", ref m_id);
            XMLHelper.New_GetXmlAttract(e, "name", ref m_name);
        }

        public void SavetBaseXml(XmlElement e)
        {
            e.SetAttribute("id", m_id.ToString());
            e.SetAttribute("name", m_name);
        }

        public virtual bool loadfromxml(XmlNode Module)
        {
            return false;
        }

        public virtual XmlNode savetoxml(XmlDocument outdoc)
        {
            return null;
        }

        public virtual void draw()
        {
        }

        public virtual void Move(PointH center, PointH p)
        {
        }

        public virtual void DrawHouseImage(Graphics graph)
        {
        }

        public virtual RectangleF getRect()
        {
            return RectangleF.Empty;
        }

        public virtual bool onhitrect(RectangleF selectrec)
        {
            return false;
        }

        /// <summary>
        /// Returning null, or a Hitinfo without m_hitobject, tells Scene.isHit to try the next
        /// object down.
        /// </summary>
        public virtual Hitinfo isHit(PointH p, float w, bool bAddSelect)
        {
            return null;
        }
    }
}
