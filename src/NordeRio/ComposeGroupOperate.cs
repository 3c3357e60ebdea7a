/*
 * Lets the user pick and drag cabinet groups in a scene, and defines the group object itself.
 * ComposeGroupOperate handles mouse input: a left click hit-tests the scene, remembers the
 * ComposeGroup it hits, and later moves shift that group by the cursor delta until mouse-up.
 * ComposeGroup stores a corner position, a size and an angle. SetRect turns these into four
 * rotated corners that drawing, hit testing and bounds all read, so every change to position, size
 * or angle must be followed by SetRect. Groups are loaded from XML, whose inner markup is kept and
 * written back on save, or from old backup data through the readoldfile command.
 */
using ScenseBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using CXML_XMLHelper;
using System.Drawing;
using System.Drawing.Drawing2D;
using CYNENORTextLine;
using CXMTDOOR;

namespace NordeRio
{
    public class ComposeGroupOperate : BaseOperate
    {
        /// <summary>
        /// Set to IsMoveBody on a successful hit and to IsNone on mouse-up, so mousemove only drags
        /// between those two events.
        /// </summary>
        MouseOpt Option = MouseOpt.IsMoveBody;
        /// <summary>
        /// The group hit by the last successful click. It is kept after mouse-up, so SetCengJi
        /// still acts on it.
        /// </summary>
        ComposeGroup Cur_Obj = null;
        /// <summary>
        /// The previous cursor position during a drag. mousemove replaces it after each move, so
        /// each move applies only the delta since the last event.
        /// </summary>
        PointH MouDownPT = null;
        Dictionary<string, TextLine> textlines = new Dictionary<string, TextLine>();
        TextLine textline1 = null;

        /// <summary>
        /// This constructor passes a null scene and adds no text lines.
        /// </summary>
        public ComposeGroupOperate() : base(null, "ComposeGroupOperate")
        {

        }

        /// <summary>
        /// Fills textlines with four entries keyed text_1 to text_4, all built on the given scene.
        /// </summary>
        public ComposeGroupOperate(Scene sc) : base(sc, "ComposeGroupOperate")
        {
            textlines.Add("text_1", new TextLine(sc, "textline"));
            textlines.Add("text_2", new TextLine(sc, "textline"));
            textlines.Add("text_3", new TextLine(sc, "textline"));
            textlines.Add("text_4", new TextLine(sc, "textline"));

        }
        /// <summary>
        /// Creates a fresh textline1 each time the operation starts.
        /// </summary>
        public override void OnBeginOp()
        {
            textline1 = new TextLine(m_scene, "textline");
        }

        public override DrawObject instanceobject()
        {
            return new ComposeGroup(m_scene, "组合柜");
        }

        public override void mousedown(MOUSE_TYPE mousetype, int x, int y)
        {
            // Temporary objects are cleared before hit testing, whichever button was pressed.
            m_scene.ResetTempObject();
            PointH curpoint = new PointH(x, y);
            if (mousetype == MOUSE_TYPE.MOUSE_LEFT_DOWN)
            {
                // The scene is hit-tested with width 50 at the cursor. Only a hit whose ClassName
                // is "composegroup" starts a drag.
                Hitinfo hitinfo = m_scene.isHit(curpoint, 50, true);
                if (hitinfo != null && hitinfo.m_hitobject.ClassName == "composegroup")
                {
                    Option = MouseOpt.IsMoveBody;
                    MouDownPT = new PointH(x, y);
                    Cur_Obj = hitinfo.m_hitobject as ComposeGroup;
                    // Records this group's class name as the scene's click-message operation type
                    // before redrawing.
                    Cur_Obj.New_GetDetailValue();
                    m_scene.draw();
                    m_scene.m_drawpanel.Focus();
                    return;
                }
                else
                {
                    // A click outside any group deselects the previously hit group, then ends the
                    // scene's current operation.
                    if (Cur_Obj != null)
                    {
                        Cur_Obj.unSelected();
                    }
                    m_scene.finshEnd();
                    m_scene.draw();
                }
            }
        }
        public override void mousemove(MOUSE_TYPE mousetype, int x, int y)
        {
            PointH curpoint = new PointH(x, y);
            // Returns early when the new point compares equal to the last recorded one, so there
            // is nothing to move.
            if (curpoint == MouDownPT)
            {
                return;
            }
            if (Option == MouseOpt.IsMoveBody && Cur_Obj != null)
            {
                // Move passes the difference between the two points to ReSetPosition. For example,
                // MouDownPT (100,100) and a cursor at (130,90) shift n_xpos by +30 and n_ypos by
                // -10, and the corners are then rebuilt.
                Cur_Obj.Move(MouDownPT, curpoint);
                MouDownPT = curpoint;
                m_scene.draw();
            }
        }

        public void SetDim(bool showtxt, PointH pt, ComposeGroup comp)
        {

        }


        /// <summary>
        /// Closes the polygon by appending a copy of its first point to the caller's list, so the
        /// list grows by one on each call. Every edge is then passed with the same start–end line
        /// into Get2LineCrossPt, which shares one ref point. The point returned is whatever the
        /// last of those calls leaves in it.
        /// </summary>
        public PointH JiSuanJiaoDian(List<PointH> pts, PointH start, PointH end)
        {
            PointH retpoint = new PointH();
            pts.Add(new PointH(pts[0].X, pts[0].Y));
            for (int i = 0; i < pts.Count - 1; i++)
            {
                CalTool.Get2LineCrossPt(start, end, pts[i], pts[i + 1], false, ref retpoint);
            }
            return retpoint;
        }

        public override void mouseup(MOUSE_TYPE mousetype, int x, int y)
        {
            // Ends any drag. Cur_Obj stays set, but moves are ignored until the next hit.
            Option = MouseOpt.IsNone;
        }


        //作用：激发某个命令

        public override void ActCommand(string strcommand)
        {
            // 读取Bak文件中旧的数据
            if (strcommand.ToLower().Contains("readoldfile"))
            {
                List<OldComposeGroupDT> olddata = m_scene.VALLELIA_OldObjData.ComposeGroups;
                if (olddata.Count > 0)
                {
                    New_ReadOldFile(olddata);
                }
            }
        }

        /// <summary>
        /// Builds one new group per old record, in list order.
        /// </summary>
        public void New_ReadOldFile(List<OldComposeGroupDT> olddata)
        {
            foreach (OldComposeGroupDT compose in olddata)
            {
                CreateComposeGroup(compose);
            }
        }

        /// <summary>
        /// The old record's CenterPT becomes n_xpos/n_ypos, which SetRect uses as the pivot corner.
        /// n_ComposeGrop stays empty, so saving this group writes the short generated ComposeGroup
        /// element.
        /// </summary>
        public void CreateComposeGroup(OldComposeGroupDT compose)
        {
            ComposeGroup NewCompose = new ComposeGroup(m_scene, "guizi");
            NewCompose.n_width = compose.Width;
            NewCompose.n_length = compose.Length;
            NewCompose.n_xpos = compose.CenterPT.X;
            NewCompose.n_ypos = compose.CenterPT.Y;
            NewCompose.n_angle = compose.Angle;
            NewCompose.SetRect();
            m_scene.addObject(NewCompose, false);
        }

        /// <summary>
        /// The argument i is not read. The operation works on the last hit group through the
        /// current house.
        /// </summary>
        public override void SetCengJi(int i)
        {
            if (Cur_Obj != null)
            {
                m_scene.getcurhouse().New_Set_CengJi_Xia(Cur_Obj);
                m_scene.draw();
            }
        }

    }


    /// <summary>
    /// A rectangular cabinet group defined by the corner (n_xpos, n_ypos), a width along X, a
    /// length along Y, and a rotation in degrees about that corner.
    /// </summary>
    public class ComposeGroup : DrawObject
    {
        public string n_name = "";
        public string n_id = "";
        public int N_wallid = 0;
        public string n_ComposeGrop = "";
        /// <summary>
        /// Always rebuilt from n_xpos/n_ypos by SetRect, so values loaded from the position
        /// attribute are replaced.
        /// </summary>
        public PointH n_position = new PointH(0, 0);
        public PointH N_CenterPT = new PointH();

        /// <summary>
        /// The four rotated corners in order: origin, +width, +width+length, +length. They are
        /// filled by SetRect.
        /// </summary>
        public PointH[] n_points = new PointH[4];
        public float n_angle = 0;
        public float n_width = 0;
        public float n_length = 0;
        public float n_xpos = 0;
        public float n_ypos = 0;
        public int n_movetype = 0;

        /// <summary>
        /// Only incremented, once per node visited by bianlisuoyou, so the value accumulates across
        /// loads.
        /// </summary>
        public int count = 0;
        /// <summary>
        /// Axis-aligned rectangle with truncated integer values, ignoring the angle.
        /// </summary>
        Rectangle n_rect = new Rectangle();


        public ComposeGroup(Scene sc, string name)
            : base(sc, name)
        {
            ClassName = "composegroup";
            settype(Object_Type.CompseGroup);
        }

        /// <summary>
        /// Parses "x,y" into n_position. It leaves the point unchanged if either part fails to
        /// parse.
        /// </summary>
        private void stringToCenter(string str)
        {
            string[] pos = str.Split(',');
            float x, y;
            if (!(float.TryParse(pos[0], out x) && float.TryParse(pos[1], out y)))
            {
                return;
            }
            n_position.X = x;
            n_position.Y = y;
        }

        /// <summary>
        /// Reads base data and the attributes of the ComposeGroup child. It then registers download
        /// paths for material textures, product models and accessory files found anywhere below the
        /// node, keeps the whole inner XML for saving, and rebuilds the corners.
        /// </summary>
        public override bool loadfromxml(XmlNode Module)
        {
            LoadBaseXml((XmlElement)Module);
            XmlElement source = (XmlElement)Module.SelectSingleNode("ComposeGroup");

            n_position = PointTool.getPoint("position", source, ',');
            XMLHelper.New_GetXmlAttract(source, "angle", ref n_angle);
            XMLHelper.New_GetXmlAttract(source, "width", ref n_width);
            XMLHelper.New_GetXmlAttract(source, "length", ref n_length);
            XMLHelper.New_GetXmlAttract(source, "wallid", ref N_wallid);
            XMLHelper.New_GetXmlAttract(source, "xpos", ref n_xpos);
            XMLHelper.New_GetXmlAttract(source, "ypos", ref n_ypos);
            XMLHelper.New_GetXmlAttract(source, "MoveType", ref n_movetype);
            XmlElement xe = (XmlElement)Module;
            // GetElementsByTagName searches all descendants, not only direct children.
            XmlNodeList xnl = xe.GetElementsByTagName("Material");
            foreach (XmlElement xe2 in xnl)
            {
                string urlpath = "";
                XMLHelper.New_GetXmlAttract(xe2, "urlpath", ref urlpath);
                if (!string.IsNullOrWhiteSpace(urlpath))
                {
                    string imagename = "";
                    XMLHelper.New_GetXmlAttract(xe2, "imagefile", ref imagename);
                    // The texture is keyed by the image file name without its extension. It is
                    // registered only when both urlpath and that name are non-blank.
                    string productid = Path.GetFileNameWithoutExtension(imagename);
                    if (!string.IsNullOrWhiteSpace(productid))
                    {
                        m_scene.N_Paramets.SetDownFilePath("柜体贴图", urlpath, productid, "guiti_TieTu");
                    }
                }

            }

            List<string> proURL = new List<string>();
            List<string> baseURL = new List<string>();
            bianlisuoyou(Module.ChildNodes, proURL, baseURL);
            if (proURL.Count > 0)
            {
                foreach (string purl in proURL)
                {
                    if (string.IsNullOrWhiteSpace(purl))
                    {
                        continue;
                    }
                    string ext = Path.GetExtension(purl);
                    // The comparison is case-sensitive, so ".JPG" paths are still registered as
                    // models.
                    if (ext != ".jpg")
                    {
                        m_scene.N_Paramets.SetDownFilePath("柜体模型", purl, "", "guiti_moxing");
                    }
                }
            }

            if (baseURL.Count > 0)
            {
                foreach (string burl in baseURL)
                {
                    if (string.IsNullOrWhiteSpace(burl))
                    {
                        continue;
                    }
                    m_scene.N_Paramets.SetDownFilePath("产品配套", burl, "", "guiti");
                }
            }

            // The full inner markup is kept so that savetoxml can write it back, including any
            // child data this class does not parse.
            n_ComposeGrop = Module.InnerXml;
            SetRect();
            return true;
        }

        /// <summary>
        /// Recursively collects every UrlPath attribute value below the given nodes, in document
        /// order.
        /// </summary>
        public void XMLBianLi(XmlNodeList nodes, List<string> retStr)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                XmlNode node = nodes[i];
                if (node.Attributes != null)
                {
                    XmlAttribute xl = node.Attributes["UrlPath"];
                    if (xl != null)
                    {
                        retStr.Add(xl.Value);
                    }
                }

                if (node.HasChildNodes)
                {
                    XMLBianLi(node.ChildNodes, retStr);
                }
            }
        }

        /// <summary>
        /// Depth-first walk of every node. UrlPath and urlpath values are both collected, so a node
        /// with both adds two entries. They go to webbase when that same node's BigClass is "5",
        /// and to webproduck otherwise. BigClass is not inherited from parent nodes.
        /// </summary>
        public void bianlisuoyou(XmlNodeList nodes, List<string> webproduck, List<string> webbase)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                count++;
                XmlNode node = nodes[i];
                if (node.Attributes != null)
                {
                    XmlAttribute xl = node.Attributes["BigClass"];
                    string bigclass = "";
                    if (xl != null)
                    {
                        bigclass = xl.Value;
                    }

                    XmlAttribute xl2 = node.Attributes["UrlPath"];
                    if (xl2 != null)
                    {
                        if (bigclass == "5")
                        {
                            webbase.Add(xl2.Value);
                        }
                        else
                        {
                            webproduck.Add(xl2.Value);
                        }
                    }

                    XmlAttribute xl3 = node.Attributes["urlpath"];
                    if (xl3 != null)
                    {
                        if (bigclass == "5")
                        {
                            webbase.Add(xl3.Value);
                        }
                        else
                        {
                            webproduck.Add(xl3.Value);
                        }
                    }
                }

                if (node.HasChildNodes)
                {
                    bianlisuoyou(node.ChildNodes, webproduck, webbase);
                }
            }
        }

        /// <summary>
        /// Example: corner (0,0), width 100, length 50, angle 90. The second corner becomes about
        /// (0,100), the third about (-50,100), the fourth about (-50,0), and the center (50,25)
        /// becomes about (-25,50).
        /// </summary>
        internal void SetRect()
        {
            n_rect = new Rectangle((int)n_xpos, (int)n_ypos, (int)n_width, (int)n_length);
            double ang = n_angle * Math.PI / 180;
            n_position = new PointH(n_xpos, n_ypos);
            N_CenterPT = XuanZhuan(new PointH(n_position.X + n_width / 2, n_position.Y + n_length / 2), n_position, ang);
            n_points[0] = n_position;
            n_points[1] = XuanZhuan(new PointH(n_position.X + n_width, n_position.Y), n_position, ang);
            n_points[2] = XuanZhuan(new PointH(n_position.X + n_width, n_position.Y + n_length), n_position, ang);
            n_points[3] = XuanZhuan(new PointH(n_position.X, n_position.Y + n_length), n_position, ang);
        }
        public Point PointHToPoint(PointH p)
        {
            return new Point(Convert.ToInt32(p.X), Convert.ToInt32(p.Y));
        }

        /// <summary>
        /// Rotates jisuandian about yuandian by ang radians, using the standard 2D rotation.
        /// Positive angles turn from +X toward +Y.
        /// </summary>
        public PointH XuanZhuan(PointH jisuandian, PointH yuandian, double ang)
        {
            double exta = (jisuandian.X - yuandian.X) * Math.Cos(ang) - (jisuandian.Y - yuandian.Y) * Math.Sin(ang) + yuandian.X;
            double extb = (jisuandian.X - yuandian.X) * Math.Sin(ang) + (jisuandian.Y - yuandian.Y) * Math.Cos(ang) + yuandian.Y;
            return new PointH((float)exta, (float)extb);
        }

        public override XmlNode savetoxml(XmlDocument outdoc)
        {
            XmlElement Module = (XmlElement)outdoc.CreateNode(XmlNodeType.Element, "object", "");
            SavetBaseXml(Module);
            Module.SetAttribute("class", "ComposeGroup");
            // Reuses the stored markup if there is any; otherwise it generates a minimal element
            // from angle, width and length. The position and offsets are then overwritten on the
            // ComposeGroup element, so drags made after loading are saved.
            Module.InnerXml = n_ComposeGrop != "" ? n_ComposeGrop : string.Format("<ComposeGroup angle=\"{0}\" width=\"{1}\" length=\"{2}\" />", n_angle, n_width, n_length);
            XmlElement xe = (XmlElement)Module.SelectSingleNode("ComposeGroup");
            xe.SetAttribute("position", PointTool.getPoint(n_position, ','));
            xe.SetAttribute("xpos", n_xpos.ToString());
            xe.SetAttribute("ypos", n_ypos.ToString());
            return Module;
        }

        public override void draw()
        {
            m_g = m_scene.getGraphics();
            inDraw();
        }

        public override void Move(PointH center, PointH p)
        {
            ReSetPosition(p.X - center.X, p.Y - center.Y);
        }

        public override void DrawHouseImage(Graphics graph)
        {
            draw(graph);
        }

        public void draw(Graphics g)
        {
            // Draws the closed corner polygon with a black outline. The fill is half-transparent
            // (alpha 125) unless the scene shows its inserted background image, in which case it
            // is opaque. A selected group also gets a 50-pixel blue outline.
            if (n_points.Length < 3)
            {
                return;
            }
            List<Point> points = CalTool.PointHToPoint(n_points.ToList());
            points.Add(points[0]);
            GraphicsPath gp = new GraphicsPath();
            gp.AddLines(points.ToArray());
            g.DrawPath(new Pen(Color.Black), gp);
            if (m_scene.New_ShowInsertBackImg == false)
            {
                g.FillPath(new SolidBrush(Color.FromArgb(125, 245, 222, 179)), gp);
            }
            else
            {
                g.FillPath(new SolidBrush(Color.Wheat), gp);
            }
            if (isSelected())
            {
                g.DrawPath(new Pen(Color.FromArgb(1, 136, 251), 50), gp);
            }
            gp.Dispose();
        }

        private void inDraw()
        {
            draw(m_g);
        }

        public override RectangleF getRect()
        {
            return cal.getBoundRect(n_points);
        }

        /// <summary>
        /// A selection rectangle selects the group only when it contains the rotated center point,
        /// not merely when it overlaps the group.
        /// </summary>
        public override bool onhitrect(RectangleF selectrec)
        {
            GraphicsPath gp = new GraphicsPath();
            gp.AddRectangle(selectrec);
            return gp.IsVisible(N_CenterPT);
        }

        public void New_GetDetailValue()
        {
            m_scene.New_ClickMessage.optype = this.ClassName;
        }

        public void ReSetPosition(float x, float y)
        {
            // Offsets are added to the stored corner, and all derived points are rebuilt.
            n_xpos += x;
            n_ypos += y;
            SetRect();
        }

        public override Hitinfo isHit(PointH p, float w, bool bAddSelect)
        {

            Hitinfo info = new Hitinfo();

            // If any door in the current house has N_wdoorid equal to this group's id, an empty
            // Hitinfo is returned, so such groups cannot be hit.
            if (m_scene.getcurhouse() != null)
            {
                List<DrawObject> doors = m_scene.getcurhouse().getObjList("door");
                foreach (var item in doors)
                {
                    DOOR door = item as DOOR;
                    if (door.N_wdoorid == this.getObjectID())
                    {
                        return info;
                    }
                }
            }

            // Otherwise a hit needs the point to lie inside the rotated polygon. The width w and
            // bAddSelect are not read.
            List<Point> points = CalTool.PointHToPoint(n_points.ToList());
            points.Add(points[0]);
            using (GraphicsPath gp = new GraphicsPath())
            {
                gp.AddLines(points.ToArray());
                if (gp.IsVisible(p))
                {
                    info.m_hitstate = HIT_STATE.ELEMENT;
                    info.m_hitobject = this;
                    info.m_hitpoint = p;
                }
            }
            return info;
        }
        /// <summary>
        /// Clearing the stored markup makes the next save write the short generated element.
        /// </summary>
        public void N_DisPoseData()
        {
            n_ComposeGrop = "";
        }
    }


    /// <summary>
    /// Drag state used by ComposeGroupOperate.
    /// </summary>
    public enum MouseOpt { IsNone, IsMoveBody }

}
