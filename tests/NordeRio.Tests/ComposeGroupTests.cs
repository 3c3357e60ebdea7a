/*
 * xUnit tests that drive a Scene and its ComposeGroup operate through XML files in a temporary
 * folder. Each test writes cabinet elements and opens them. It then calls the mouse handlers
 * directly with scene-unit coordinates and checks the cabinets' fields, the panel bitmap, the
 * saved XML or the exported PNG. The tests cover loading with downloads, drawing, selection,
 * dragging, layer order, old-format import, export and the operate's edge crossing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CXMTDOOR;
using NordeRio;
using ScenseBase;
using Xunit;

public class ComposeGroupTests
{
    Scene scene = new Scene(new Panel { Width = 300, Height = 300 });
    ComposeGroupOperate op;
    /// <summary>
    /// A fresh folder for each test instance keeps the written plans apart, because xUnit builds a
    /// new instance for every test.
    /// </summary>
    string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    public ComposeGroupTests()
    {
        op = new ComposeGroupOperate(scene);
        // Makes op the current operate and runs its OnBeginOp before any test body.
        scene.setOperate(op);
    }

    List<ComposeGroup> Cabinets()
    {
        return scene.getcurhouse().m_objects.OfType<ComposeGroup>().ToList();
    }

    string Cabinet(int id, float x, float y, float angle)
    {
        // Width is fixed at 600 and length at 400; {1} and {2} become xpos and ypos, and {3}
        // becomes the angle.
        return string.Format("<object class=\"ComposeGroup\" id=\"{0}\" name=\"g\"><ComposeGroup position=\"0,0\" angle=\"{3}\" width=\"600\" length=\"400\" xpos=\"{1}\" ypos=\"{2}\" MoveType=\"0\" /></object>", id, x, y, angle);
    }

    void Open(string objects)
    {
        File.WriteAllText(Path.Combine(dir, "plan.xml"), "<scene>" + objects + "</scene>");
        // scene.open replaces all objects, so each Open starts from only the cabinets given.
        scene.open(Path.Combine(dir, "plan.xml"));
    }

    void Click(int x, int y)
    {
        // The coordinates are already scene units, so Program's times-ten pixel scaling is
        // skipped.
        op.mousedown(MOUSE_TYPE.MOUSE_LEFT_DOWN, x, y);
        op.mouseup(MOUSE_TYPE.MOUSE_LEFT_UP, x, y);
    }

    [Fact]
    public void OpenLoadsCabinetsAndFetchesTheirFiles()
    {
        File.WriteAllText(Path.Combine(dir, "wood.jpg"), "t");
        string name = Path.GetFileName(dir);
        File.WriteAllText(Path.Combine(dir, name + ".3ds"), "m");
        // Mixes fetchable file URLs with an empty url and a url to a missing file, none of which
        // may stop the load.
        string files = "<Material urlpath=\"" + new Uri(Path.Combine(dir, "wood.jpg")) + "\" imagefile=\"" + name + ".jpg\" /><Material urlpath=\"\" imagefile=\"none.jpg\" /><Product BigClass=\"1\" UrlPath=\"" + new Uri(Path.Combine(dir, name + ".3ds")) + "\" /><Product UrlPath=\"file:///missing/x.3ds\" />";
        Open(Cabinet(1, 100, 100, 0).Replace("</object>", files + "</object>") + Cabinet(2, 1000, 100, 90));
        Assert.Equal(2, Cabinets().Count);
        // At 90 degrees the test expects corner 1 at (1000, 700), which is ypos 100 plus the 600
        // width.
        Assert.Equal(1000, Cabinets()[1].n_points[1].X, 2);
        Assert.Equal(700, Cabinets()[1].n_points[1].Y, 2);
        string bin = AppDomain.CurrentDomain.BaseDirectory;
        // The test expects the copies, named after the temp folder, under the application base
        // folder.
        Assert.Equal("t", File.ReadAllText(Path.Combine(bin, "guiti_TieTu", name + ".jpg")));
        Assert.Equal("m", File.ReadAllText(Path.Combine(bin, "guiti_moxing", name + ".3ds")));
    }

    [Fact]
    public void DrawFillsCabinetOnPanel()
    {
        Open(Cabinet(1, 100, 100, 0));
        Bitmap bmp = (Bitmap)scene.m_drawpanel.BackgroundImage;
        // The cabinet covers units 100..700 by 100..500, which is pixels 10..70 by 10..50. Pixel
        // (40,30) is inside, and pixel (100,100) is outside and still shows the white background.
        Assert.NotEqual(Color.White.ToArgb(), bmp.GetPixel(40, 30).ToArgb());
        Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(100, 100).ToArgb());
    }

    [Fact]
    public void ClickSelectsAndClickOffClears()
    {
        Open(Cabinet(1, 100, 100, 30).Replace("width=\"600\"", "width=\"2000\"") + Cabinet(2, 1000, 1000, 0));
        // The click lands inside the widened, rotated first cabinet, and the press sets optype to
        // "composegroup".
        Click(300, 300);
        Assert.True(Cabinets()[0].isSelected());
        Assert.Equal("composegroup", scene.New_ClickMessage.optype);
        // A click on empty space clears both the selection and optype.
        Click(2000, 2000);
        Assert.False(Cabinets()[0].isSelected());
        Assert.Equal("", scene.New_ClickMessage.optype);
        scene.addObject(new DOOR(scene, "门") { N_wdoorid = 2 }, false);
        // The test expects a door whose N_wdoorid matches cabinet 2's id to stop a click inside
        // cabinet 2 from selecting it.
        Click(1300, 1300);
        Assert.False(Cabinets()[1].isSelected());
    }

    [Fact]
    public void SaveThenOpenGivesCabinetsBack()
    {
        Open(Cabinet(1, 100, 100, 30).Replace("</object>", "<Product BigClass=\"5\" Code=\"p1\" /></object>"));
        scene.save(Path.Combine(dir, "saved.xml"));
        scene.open(Path.Combine(dir, "saved.xml"));
        Assert.Equal(30, Cabinets().Single().n_angle);
        Assert.Equal(100, Cabinets().Single().n_xpos);
        // Product children survive the save and reopen as text inside n_ComposeGrop.
        Assert.Contains("Code=\"p1\"", Cabinets().Single().n_ComposeGrop);
    }

    [Fact]
    public void JiSuanJiaoDianFindsEdgeCrossing()
    {
        List<PointH> square = new List<PointH> { new PointH(0, 0), new PointH(100, 0), new PointH(100, 100), new PointH(0, 100) };
        // A segment from inside the square heading right crosses the edge x = 100 at (100, 50).
        PointH cross = op.JiSuanJiaoDian(square.ToList(), new PointH(50, 50), new PointH(150, 50));
        Assert.Equal(100, cross.X, 2);
        Assert.Equal(50, cross.Y, 2);
        // A segment lying wholly outside the square gives the (0,0) point.
        cross = op.JiSuanJiaoDian(square.ToList(), new PointH(200, 50), new PointH(300, 50));
        Assert.Equal(0, cross.X);
        Assert.Equal(0, cross.Y);
    }

    [Fact]
    public void DragMovesCabinetByOffsetOnce()
    {
        Open(Cabinet(1, 100, 100, 0));
        op.mousedown(MOUSE_TYPE.MOUSE_LEFT_DOWN, 300, 300);
        // The two moves add up to an offset of (100, 40) from the press point, applied once rather
        // than summed per move.
        op.mousemove(MOUSE_TYPE.MOUSE_MOVE, 350, 320);
        op.mousemove(MOUSE_TYPE.MOUSE_MOVE, 400, 340);
        op.mouseup(MOUSE_TYPE.MOUSE_LEFT_UP, 400, 340);
        // A move after the button is released must not move the cabinet.
        op.mousemove(MOUSE_TYPE.MOUSE_MOVE, 900, 900);
        Assert.Equal(200, Cabinets()[0].n_xpos);
        // ypos becomes 100 + 40 = 140, and adding the 400 length puts corner 2 at 540.
        Assert.Equal(540, Cabinets()[0].n_points[2].Y);
        scene.save(Path.Combine(dir, "moved.xml"));
        Assert.Contains("xpos=\"200\" ypos=\"140\"", File.ReadAllText(Path.Combine(dir, "moved.xml")));
    }

    [Fact]
    public void ReadOldFileAddsItsCabinets()
    {
        File.WriteAllText(Path.Combine(dir, "empty.bak"), "<VALLELIA_OldObjData><ComposeGroups /></VALLELIA_OldObjData>");
        scene.readOldFile(Path.Combine(dir, "empty.bak"));
        // An empty record list adds no cabinets.
        Assert.Empty(Cabinets());
        string record = "<OldComposeGroupDT><Width>{0}</Width><Length>300</Length><Angle>{1}</Angle><CenterPT><X>{2}</X><Y>50</Y></CenterPT></OldComposeGroupDT>";
        File.WriteAllText(Path.Combine(dir, "old.bak"), "<VALLELIA_OldObjData><ComposeGroups>" + string.Format(record, 500, 0, 10) + string.Format(record, 800, 45, 2000) + "</ComposeGroups></VALLELIA_OldObjData>");
        scene.readOldFile(Path.Combine(dir, "old.bak"));
        // Saving and reopening checks that the imported cabinets are kept in the file.
        scene.save(Path.Combine(dir, "old.xml"));
        scene.open(Path.Combine(dir, "old.xml"));
        Assert.Equal(new float[] { 500, 800 }, Cabinets().Select(c => c.n_width));
        Assert.Equal(new float[] { 0, 45 }, Cabinets().Select(c => c.n_angle));
        // Each old record's CenterPT X becomes the cabinet's xpos.
        Assert.Equal(new float[] { 10, 2000 }, Cabinets().Select(c => c.n_xpos));
        Assert.Equal(300, Cabinets()[1].n_length);
    }

    [Fact]
    public void SetCengJiSendsPressedCabinetUnderTheOther()
    {
        Open(Cabinet(1, 100, 100, 0) + Cabinet(2, 400, 100, 0));
        // The cabinets overlap over x 400..700. The click hits cabinet 2 because it comes later in
        // the list and is tested first.
        Click(600, 300);
        Assert.True(Cabinets()[1].isSelected());
        // Moving cabinet 2 to the start of the list lets the second click reach cabinet 1 first.
        op.SetCengJi(0);
        // Clears the selection so that only the next click's result is counted.
        scene.finshEnd();
        Click(600, 300);
        Assert.Equal(1, scene.getcurhouse().m_objects.Single(o => o.isSelected()).getObjectID());
    }

    [Fact]
    public void ExportImageDrawsCabinetsWithinTheirBounds()
    {
        string png = Path.Combine(dir, "plan.png");
        scene.exportImage(png);
        // An empty scene writes no file.
        Assert.False(File.Exists(png));
        Open(Cabinet(1, 100, 100, 0) + Cabinet(2, 1000, 500, 0));
        scene.exportImage(png);
        using (Bitmap bmp = new Bitmap(png))
        {
            // The union of 100..1600 by 100..900 units gives 151 by 81 pixels.
            Assert.Equal(new Size(151, 81), bmp.Size);
            Color fill = bmp.GetPixel(30, 20);
            // Pixel (30,20) maps to units (400,300), which lies inside cabinet 1.
            Assert.Equal(new[] { 125, 222, 179 }, new int[] { fill.A, fill.G, fill.B });
            // Pixel (120,10) maps to units (1300,200), which lies above cabinet 2, so it stays
            // transparent.
            Assert.Equal(0, bmp.GetPixel(120, 10).A);
        }
    }
}
