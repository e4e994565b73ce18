/*
 * Tests the repointing of pose links. Go reads a figure, the pose scripts it loads and a pose
 * file, then rewrites each link that names a channel by something other than its internal name.
 * The original pose is kept as .old, and a second run is refused while that .old exists. The pose
 * parse machine is also tested directly, both for links and for channel names.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FixPoseChannels
{
    // One class, so the tests never run at once: the parse machines keep static state.
    public class FixPoseChannelsTests
    {
        /// <summary>
        /// The hip channel block loads a.pz2 through a colon path, which is resolved under the
        /// runtime folder, and a.pz2 in turn loads b.pz2.
        /// </summary>
        const string Cr2 = @"{
actor hip:1
	{
	storageOffset 0 0 0
	geomHandlerGeom 13 hip
	}
actor hip:1
	{
	name Hip
	channels
		{
		readScript "":Runtime:libraries:pose:a.pz2""
		rotateX xrot
			{
			name xrot
			}
		}
	}
}
";

        const string Pz2 = @"{
actor hip:1
	{
	channels
		{
		valueParm PBMFoo
			{
			name Foo
			valueOpDeltaAdd
				Figure 1
				hip:1
				Bar
			deltaAddDelta 1
			valueOpDeltaAdd
				Figure 1
				hip:1
				PBMFoo
			deltaAddDelta 1
			}
		valueParm PBMBar
			{
			name Bar
			valueOpDeltaAdd
				Figure 1
				hip:1
				rotateX
			deltaAddDelta 1
			}
		}
	}
}
";

        /// <summary>
        /// Clicks Go while a timer closes every other open form every 200 ms, so the run is not
        /// left waiting on one of them.
        /// </summary>
        static void Go(Form1 f)
        {
            using (Timer t = new Timer { Interval = 200 })
            {
                t.Tick += (s, e) =>
                {
                    foreach (Form o in Application.OpenForms.Cast<Form>().Where(o => o != f).ToList())
                        o.Close();
                };
                t.Start();
                ((Button)f.Controls["Go"]).PerformClick();
            }
        }

        [Fact]
        public void GoRepointsLinksAndKeepsTheOriginal()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string poseDir = Path.Combine(dir, "Runtime", "libraries", "pose");
            Directory.CreateDirectory(poseDir);
            File.WriteAllText(Path.Combine(poseDir, "a.pz2"),
                "valueParm PBMFoo\n{\nname PBMFoo\n}\nreadScript \":Runtime:libraries:pose:b.pz2\"\n");
            File.WriteAllText(Path.Combine(poseDir, "b.pz2"), "valueParm PBMBar\n{\nname PBMBar\n}\n");
            string cr2 = Path.Combine(dir, "Figure.cr2");
            string pz2 = Path.Combine(dir, "Pose.pz2");
            File.WriteAllText(cr2, Cr2);
            File.WriteAllText(pz2, Pz2);

            using (Form1 f = new Form1())
            {
                f.Show();
                f.Controls["runtimeFolder"].Text = dir;
                f.Controls["Figure"].Text = cr2;
                f.Controls["Pose"].Text = pz2;
                Go(f);

                // Two links change. Bar, the name of the pose's own PBMBar channel, becomes
                // PBMBar, and rotateX, the type of the figure's xrot channel, becomes xrot. The
                // link that already says PBMFoo stays as it is.
                string[] original = Pz2.TrimEnd('\n').Split('\n');
                string[] expected = original.ToArray();
                expected[11] = "\t\t\t\tPBMBar";
                expected[25] = "\t\t\t\txrot";
                // The .old copy holds the untouched original, and the rewritten text replaces the
                // pose file itself.
                Assert.Equal(original, File.ReadAllLines(pz2 + ".old"));
                Assert.Equal(expected, File.ReadAllLines(pz2));

                // A second Go stops at the move, because the .old from the first is still there:
                // both files stay as they are and no .fix is left beside them.
                Go(f);
                Assert.Equal(original, File.ReadAllLines(pz2 + ".old"));
                Assert.Equal(expected, File.ReadAllLines(pz2));
                Assert.False(File.Exists(pz2 + ".fix"));
            }
        }

        [Fact]
        public void PoseParseMachineReadsLinksAndChannelNames()
        {
            PoseParseMachine.Start();
            // Each of the six valueOp keywords starts a link, and the next three lines give the
            // figure, the actor and the channel. Each line is trimmed and the actor loses its :2
            // suffix. The link is returned on the channel line, so a fourth line returns null.
            foreach (string op in new[] { "valueOpPlus", "valueOpMinus", "valueOpTimes", "valueOpDivideBy", "valueOpDivideInto", "valueOpDeltaAdd" })
            {
                Assert.Null(PoseParseMachine.ProcessLine(op));
                Assert.Null(PoseParseMachine.ProcessLine(" Figure 2 "));
                Assert.Null(PoseParseMachine.ProcessLine("lHand:2"));
                PoseFix fix = PoseParseMachine.ProcessLine(" PBMFist ");
                Assert.Equal(new[] { "Figure 2", "lHand", "PBMFist" }, new[] { fix.Figure, fix.Actor, fix.Channel });
                Assert.Null(PoseParseMachine.ProcessLine("PBMFist"));
            }

            // A record comes only from a targetGeom or valueParm line followed by a name line,
            // under the last actor seen. The rotateX channel called Bend gives nothing.
            PoseParseMachine.StartForName();
            string[] names = new[]
            {
                "actor lHand:2", "rotateX xrot", "name Bend", "targetGeom PBMFist", "name Fist",
                "actor rHand:2", "valueParm PBMSpread", "name Spread",
            }.Select(l => PoseParseMachine.ProcessLineForName(l)).Where(p => p != null)
                .Select(p => p.Actor + "." + p.Channel + "=" + p.Name).ToArray();
            Assert.Equal(new[] { "lHand.PBMFist=Fist", "rHand.PBMSpread=Spread" }, names);
        }
    }
}
