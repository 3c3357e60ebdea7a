/*
 * Starts the editor: a window with a menu strip and a fill panel hosts a Scene, and every panel
 * mouse event goes to the Scene's current operate. Pixel coordinates are multiplied by
 * Scene.m_unitsperpixel before dispatch, so operates work in scene units. Menu items show file
 * dialogs and pass the chosen path to Scene file methods. A path given on the command line is
 * opened before the message loop starts.
 */
using ScenseBase;
using System;
using System.Windows.Forms;

namespace NordeRio
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form { Width = 1000, Height = 700 };
            Panel panel = new Panel { Dock = DockStyle.Fill };
            MenuStrip menu = new MenuStrip();
            // The panel is added before the menu so that docking gives the menu the top edge and
            // leaves the panel only the area below it.
            form.Controls.Add(panel);
            form.Controls.Add(menu);
            Scene scene = new Scene(panel);
            scene.setOperate(new ComposeGroupOperate(scene));
            panel.MouseDown += (s, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    // A press at pixel (30, 20) reaches the operate as (300, 200) scene units.
                    scene.m_curoperate.mousedown(MOUSE_TYPE.MOUSE_LEFT_DOWN, e.X * Scene.m_unitsperpixel, e.Y * Scene.m_unitsperpixel);
                    // The window title shows whatever optype the press left in New_ClickMessage.
                    form.Text = scene.New_ClickMessage.optype;
                }
            };
            panel.MouseMove += (s, e) => scene.m_curoperate.mousemove(MOUSE_TYPE.MOUSE_MOVE, e.X * Scene.m_unitsperpixel, e.Y * Scene.m_unitsperpixel);
            panel.MouseUp += (s, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    scene.m_curoperate.mouseup(MOUSE_TYPE.MOUSE_LEFT_UP, e.X * Scene.m_unitsperpixel, e.Y * Scene.m_unitsperpixel);
                }
            };
            // With a null dialog the action runs at once with a null path; otherwise it runs only
            // after the user confirms with OK.
            Action<string, FileDialog, Action<string>> addmenu = (text, dialog, act) => menu.Items.Add(text, null, (s, e) =>
            {
                if (dialog == null || dialog.ShowDialog() == DialogResult.OK)
                {
                    act(dialog?.FileName);
                }
            });
            addmenu("打开", new OpenFileDialog(), scene.open);
            addmenu("保存", new SaveFileDialog(), scene.save);
            addmenu("读取旧文件", new OpenFileDialog(), scene.readOldFile);
            // Ignores the null path and calls SetCengJi(0) on the current operate; the tests show
            // this moves the pressed cabinet beneath the others.
            addmenu("置于底层", null, file => scene.m_curoperate.SetCengJi(0));
            addmenu("导出户型图", new SaveFileDialog(), scene.exportImage);
            if (args.Length > 0)
            {
                scene.open(args[0]);
            }
            Application.Run(form);
        }
    }
}
