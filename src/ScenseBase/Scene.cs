/*
 * Holds the drawing model and its file input and output. A House keeps the drawable objects in
 * order from bottom to top, and temporary objects are drawn above them. Input goes to
 * m_curoperate, which changes objects and calls back into addObject, isHit, draw and finshEnd.
 * Opening XML asks the operate registered as the class name plus "Operate" to create each object,
 * then runs any downloads queued in N_Paramets during loading. Drawing renders into a fresh bitmap
 * scaled by 1/m_unitsperpixel and sets it as the panel background; export renders the same units
 * into a PNG cropped to the objects' bounds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace ScenseBase
{
    public class House
    {
        public List<DrawObject> m_objects = new List<DrawObject>();

        public List<DrawObject> getObjList(string classname)
        {
            // Returns a new list, so callers can change it without touching m_objects.
            return m_objects.Where(o => o.ClassName == classname).ToList();
        }

        public void New_Set_CengJi_Xia(DrawObject obj)
        {
            // Moving the object to index 0 draws it first and hit-tests it last, which puts it
            // under the rest. An object not in the list is not inserted.
            if (m_objects.Remove(obj))
            {
                m_objects.Insert(0, obj);
            }
        }
    }

    public class ClickMessage
    {
        public string optype = "";
    }

    public class Paramets
    {
        List<string[]> m_downfiles = new List<string[]>();

        public void SetDownFilePath(string kind, string url, string productid, string folder)
        {
            // Each entry stores the url, product id and target folder in that order, and DownFiles
            // reads them back by index.
            m_downfiles.Add(new string[] { url, productid, folder });
        }

        public void DownFiles()
        {
            using (WebClient client = new WebClient())
            {
                foreach (string[] file in m_downfiles)
                {
                    string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file[2]);
                    // With product id "p1" and a url ending in wood.jpg, the file is saved as
                    // "p1.jpg"; an empty id keeps the url's own file name.
                    string name = file[1] == "" ? Path.GetFileName(file[0]) : file[1] + Path.GetExtension(file[0]);
                    // A failed download is skipped, and the remaining entries still run.
                    try
                    {
                        Directory.CreateDirectory(dir);
                        client.DownloadFile(file[0], Path.Combine(dir, name));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Clearing the queue stops the next open from fetching the same files again.
            m_downfiles.Clear();
        }
    }

    public class OldComposeGroupDT
    {
        public float Width;
        public float Length;
        public float Angle;
        public PointH CenterPT = new PointH();
    }

    public class VALLELIA_OldObjData
    {
        public List<OldComposeGroupDT> ComposeGroups = new List<OldComposeGroupDT>();
    }

    public class Scene
    {
        /// <summary>
        /// Scene units per screen pixel: mouse input is multiplied by this value, and drawing
        /// scales by its inverse.
        /// </summary>
        public const int m_unitsperpixel = 10;
        public Panel m_drawpanel;
        public bool New_ShowInsertBackImg = false;
        public ClickMessage New_ClickMessage = new ClickMessage();
        public Paramets N_Paramets = new Paramets();
        public VALLELIA_OldObjData VALLELIA_OldObjData = new VALLELIA_OldObjData();
        public Dictionary<string, BaseOperate> m_operates = new Dictionary<string, BaseOperate>();
        public BaseOperate m_curoperate = null;
        House m_house = new House();
        /// <summary>
        /// Drawn after the house objects, so they appear on top; they are not saved or hit-tested
        /// here.
        /// </summary>
        List<DrawObject> m_tempobjects = new List<DrawObject>();
        Graphics m_g = null;

        public Scene(Panel panel)
        {
            m_drawpanel = panel;
            panel.Resize += (s, e) => draw();
        }

        public House getcurhouse()
        {
            return m_house;
        }

        public Graphics getGraphics()
        {
            return m_g;
        }

        public void setOperate(BaseOperate op)
        {
            m_curoperate = op;
            // OnBeginOp runs after the switch, when m_curoperate already points at op.
            op.OnBeginOp();
        }

        public void addObject(DrawObject obj, bool bdraw)
        {
            if (obj.m_id == 0)
            {
                // DefaultIfEmpty makes an empty house yield 0, so the first object gets id 1; with
                // ids 1 and 5 present, the next is 6. A nonzero id is kept even if another object
                // already has it.
                obj.m_id = m_house.m_objects.Select(o => o.m_id).DefaultIfEmpty().Max() + 1;
            }
            m_house.m_objects.Add(obj);
            if (bdraw)
            {
                draw();
            }
        }

        public Hitinfo isHit(PointH p, float w, bool bAddSelect)
        {
            // Walks from the end because later objects are drawn on top, so the topmost hit wins.
            for (int i = m_house.m_objects.Count - 1; i >= 0; i--)
            {
                Hitinfo info = m_house.m_objects[i].isHit(p, w, bAddSelect);
                if (info != null && info.m_hitobject != null)
                {
                    // Only sets the flag; with bAddSelect false, an existing selection stays as it
                    // is.
                    info.m_hitobject.m_selected |= bAddSelect;
                    return info;
                }
            }
            return null;
        }

        public void draw()
        {
            Bitmap bmp = new Bitmap(Math.Max(1, m_drawpanel.Width), Math.Max(1, m_drawpanel.Height));
            // Objects draw through the Graphics that getGraphics returns while this block runs.
            using (m_g = Graphics.FromImage(bmp))
            {
                m_g.Clear(Color.White);
                // One scene unit is a tenth of a pixel, so an object spanning 100..700 units
                // covers pixels 10..70.
                m_g.ScaleTransform(1f / m_unitsperpixel, 1f / m_unitsperpixel);
                foreach (DrawObject obj in m_house.m_objects.Concat(m_tempobjects))
                {
                    obj.draw();
                }
            }
            Image old = m_drawpanel.BackgroundImage;
            m_drawpanel.BackgroundImage = bmp;
            // The previous bitmap is disposed only after the panel has stopped showing it.
            old?.Dispose();
        }

        public void ResetTempObject()
        {
            m_tempobjects.Clear();
        }

        public void finshEnd()
        {
            m_house.m_objects.ForEach(o => o.unSelected());
            New_ClickMessage.optype = "";
        }

        public void open(string path)
        {
            XmlDocument doc = new XmlDocument();
            // The file is loaded before the list is cleared, so a file that fails to load leaves
            // the current objects in place.
            doc.Load(path);
            m_house.m_objects.Clear();
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("object"))
            {
                BaseOperate op;
                // Class "ComposeGroup" looks up "ComposeGroupOperate"; elements whose class has no
                // registered operate are skipped.
                if (m_operates.TryGetValue(e.GetAttribute("class") + "Operate", out op))
                {
                    DrawObject obj = op.instanceobject();
                    obj.loadfromxml(e);
                    addObject(obj, false);
                }
            }
            // Runs the downloads that objects queued during loading, once every object has been
            // read.
            N_Paramets.DownFiles();
            draw();
        }

        public void save(string path)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.AppendChild(doc.CreateElement("scene"));
            foreach (DrawObject obj in m_house.m_objects)
            {
                // Each node returned by savetoxml must be created from doc, because AppendChild
                // rejects nodes that belong to another document.
                root.AppendChild(obj.savetoxml(doc));
            }
            doc.Save(path);
        }

        public void readOldFile(string path)
        {
            using (FileStream fs = File.OpenRead(path))
            {
                // Replaces the previous old-format data. Current objects are not cleared, so the
                // operates add to what is already there.
                VALLELIA_OldObjData = (VALLELIA_OldObjData)new XmlSerializer(typeof(VALLELIA_OldObjData)).Deserialize(fs);
            }
            foreach (BaseOperate op in m_operates.Values)
            {
                // Every registered operate gets the command, not only the current one.
                op.ActCommand("readoldfile");
            }
            draw();
        }

        public void exportImage(string path)
        {
            // Aggregate needs at least one element, so an empty house writes no file.
            if (m_house.m_objects.Count == 0)
            {
                return;
            }
            // Union of all object rectangles, in scene units.
            RectangleF rect = m_house.m_objects.Select(o => o.getRect()).Aggregate(RectangleF.Union);
            // A union of 1500 by 800 units gives ceil(150)+1 by ceil(80)+1, which is 151 by 81
            // pixels.
            using (Bitmap bmp = new Bitmap((int)Math.Ceiling(rect.Width / m_unitsperpixel) + 1, (int)Math.Ceiling(rect.Height / m_unitsperpixel) + 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.ScaleTransform(1f / m_unitsperpixel, 1f / m_unitsperpixel);
                // The translation is applied before the scale, so the union's top-left corner
                // lands on pixel (0,0).
                g.TranslateTransform(-rect.X, -rect.Y);
                foreach (DrawObject obj in m_house.m_objects)
                {
                    // The bitmap is never cleared here, so pixels no object touches stay
                    // transparent in the PNG.
                    obj.DrawHouseImage(g);
                }
                bmp.Save(path, ImageFormat.Png);
            }
        }
    }
}
