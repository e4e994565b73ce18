/*
 * Tests the conversion of a Poser figure's weight maps and joint channels into Carrara skin
 * blocks. The first test runs the whole conversion through the form's controls and its Go button
 * and compares the written file line by line. The other tests check the pieces separately: the
 * Poser figure parser, the Carrara weight reader, and the joint choice and scrubbing on one
 * vertex. Two of the tests run under a decimal-comma culture through InCulture. Each parse machine
 * is reset with its start call and then fed one line at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FixPoseChannels
{
    // One class, so the tests never run at once: the parse machines keep static state.
    public class ConvertPoserWeightingTests
    {
        /// <summary>
        /// Hip has its own jointx map and a jointx_abdomen map, which the channel that names
        /// abdomen as otherActor uses. Abdomen points its X, Z and Y channels at the same jointx
        /// map, with bulging on for all three, and also has a left bulge map for Y.
        /// </summary>
        const string Cr2 = @"{
actor BODY:1
	{
	storageOffset 0 0 0
	}
actor hip:1
	{
	storageOffset 0 0 0
	geomHandlerGeom 13 hip
	}
actor abdomen:1
	{
	storageOffset 0 0 0
	geomHandlerGeom 13 abdomen
	}
actor BODY:1
	{
	name Body
	}
actor hip:1
	{
	name Hip
	parent BODY:1
	weightMap jointx
		{
		numbVerts 3
		v 0 1
		v 1 0.5
		}
	weightMap jointx_abdomen
		{
		numbVerts 3
		v 0 0.25
		}
	channels
		{
		jointX jointx
			{
			name jointx
			mapname jointx
			calcWeights 1
			}
		jointX jointx_abdomen
			{
			name jointx_abdomen
			otherActor abdomen:1
			mapname jointx_abdomen
			calcWeights 1
			}
		}
	}
actor abdomen:1
	{
	name Abdomen
	parent hip:1
	weightMap jointx
		{
		numbVerts 2
		v 0 1
		v 1 0.75
		}
	weightMap bulgeLeft_jointy
		{
		numbVerts 2
		v 1 0.5
		}
	channels
		{
		jointX jointx
			{
			name jointx
			mapname jointx
			doBulge 1
			calcWeights 1
			}
		jointZ jointz
			{
			name jointz
			mapname jointx
			doBulge 1
			calcWeights 1
			}
		jointY jointy
			{
			name jointy
			mapname jointx
			doBulge 1
			useBulgeMapLeft 1
			calcWeights 1
			}
		}
	}
}
";

        /// <summary>
        /// Builds an unconverted skin block: one joint, id 0, with eight zero weights. The FigI
        /// pair that follows picks the figure actor and the vertex; in the expected output, 2 lands
        /// on hip, 3 on abdomen and 9 on nothing.
        /// </summary>
        static string Block(string figI)
        {
            // Each list starts with its count: join gives the number of joints and then their ids,
            // and weig gives the number of values and then the values, eight per joint.
            return "SkiD {\nchan 8\nprmJ 0\njoin 1,0\nweig 8,0,0,0,0,0,0,0,0\n}\nFigI " + figI + "\n";
        }

        /// <summary>
        /// Restores the previous culture in finally, so a failing assertion cannot leave the test
        /// thread in the changed culture.
        /// </summary>
        static void InCulture(string name, Action test)
        {
            CultureInfo before = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(name);
            try
            {
                test();
            }
            finally
            {
                CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public void GoWritesConvertedSkinBlocksBesideTheCarFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string car = Path.Combine(dir, "Figure.car");
            string cr2 = Path.Combine(dir, "Figure.cr2");
            File.WriteAllText(cr2, Cr2);
            // The Acto block maps hip:1 to joint 1 and abdomen:1 to joint 2, and these are the ids
            // that show up in the converted join lists.
            string carText = "Acto {\nnami \"hip:1\"\njoin 1\nnami \"abdomen:1\"\njoin 2\n}\n"
                + Block("2, 0") + Block("2, 1") + Block("3, 1") + Block("9, 0");
            File.WriteAllText(car, carText);

            // A decimal comma culture: weights are still read and written with a point.
            InCulture("de-DE", () =>
            {
                using (Form1 f = new Form1())
                using (Timer t = new Timer { Interval = 200 })
                {
                    f.Show();
                    f.Controls["Figure"].Text = car;
                    f.Controls["cr2file"].Text = cr2;
                    t.Tick += (s, e) =>
                    {
                        // Copies the list with ToList before closing anything, because closing a
                        // form changes Application.OpenForms while it is being enumerated.
                        foreach (Form o in Application.OpenForms.Cast<Form>().Where(o => o != f).ToList())
                            o.Close();
                    };
                    // Starts the timer before the click, because the click runs the conversion on
                    // this thread and ticks reach the handler only while that run pumps messages.
                    t.Start();
                    ((Button)f.Controls["Go"]).PerformClick();
                }
            });

            // Checks that the source .car file is left untouched; the result goes into a separate
            // file.
            Assert.Equal(carText, File.ReadAllText(car));
            // Hip vertex 0 has weight 1 in its own jointx map and 0.25 in jointx_abdomen. This
            // gives two joints, 1 and 2, with sixteen weights, the 0.25 in the first slot of the
            // abdomen joint. Vertex 1 keeps only its 0.5. The block for 9, 0 matches no actor and
            // comes out unchanged.
            string[] expected =
            {
                "Acto {", "nami \"hip:1\"", "join 1", "nami \"abdomen:1\"", "join 2", "}",
                "SkiD {", "chan 8", "prmJ 1", "join 2,1,2", "weig 16,1,0,0,0,0,0,0,0,0.25,0,0,0,0,0,0,0", "}", "FigI 2, 0",
                "SkiD {", "chan 8", "prmJ 1", "join 1,1", "weig 8,0.5,0,0,0,0,0,0,0", "}", "FigI 2, 1",
                // Abdomen bends in X, Z and Y, all bulging: eight slots hold rotX, nBlX, pBlX,
                // rotY, nBlY, pBlY and rotZ, and the Y bulge map finds no room.
                "SkiD {", "chan 8", "prmJ 2", "join 1,2", "weig 8,0.75,0,0,0.75,0,0,0.75,0", "}", "FigI 3, 1",
                "SkiD {", "chan 8", "prmJ 0", "join 1,0", "weig 8,0,0,0,0,0,0,0,0", "}", "FigI 9, 0",
            };
            // The output is named after the .car file with _converted added and is written to the
            // same folder.
            Assert.Equal(expected, File.ReadAllLines(Path.Combine(dir, "Figure_converted.car")));
        }

        [Fact]
        public void FigureParseMachineReadsActorsMapsAndChannels()
        {
            // ProcessLine hands back an actor when the next actor line begins. BODY and rFoot,
            // which have no maps or channels, are never returned, and rHand is still open when the
            // lines run out.
            string[] lines =
            {
                "actor BODY:1", "{", "name Body", "}",
                "actor rFoot:1", "{", "}",
                "actor lHand:2", "{", "name Left Hand", "parent lForeArm:2",
                "weightMap jointx", "{", "numbVerts 3", "v 1 0.5", "}",
                "channels", "{", "jointX jointx_lForeArm", "{", "name Bend", "otherActor lForeArm:2",
                "mapname jointx", "otherActor lShldr:2", "otherActor chest:2", "posBulge 0.2", "negBulge 0", "calcWeights 1", "}",
                "jointZ jointz", "{", "name Side", "negBulge 0.2", "posBulge 0", "calcWeights 1", "}", "}",
                "actor rHand:1", "{", "name Right Hand",
            };
            FigureParseMachine.Start();
            List<PoserActor> returned = new List<PoserActor>();
            foreach (string l in lines)
            {
                PoserActor a = FigureParseMachine.ProcessLine(l);
                if (a != null)
                    returned.Add(a);
            }

            PoserActor hand = Assert.Single(returned);
            Assert.Equal("lHand", hand.InternalName);
            Assert.Equal("Left Hand", hand.DisplayName);
            Assert.Equal("lForeArm", hand.Parent);
            // numbVerts 3 gives an entry for every vertex from 0 to 2, and vertices without a v
            // line hold 0.
            Assert.Equal(new Dictionary<int, double> { { 0, 0.0 }, { 1, 0.5 }, { 2, 0.0 } }, Assert.Single(hand.Weights).Weights);
            Assert.Equal(2, hand.Channels.Count);
            PoserChannel bend = hand.Channels[0];
            Assert.Equal("Bend", bend.DisplayName);
            Assert.Equal("jointx", bend.WeightMap);
            Assert.Equal("lForeArm", bend.OtherActor);
            // The first otherActor fills OtherActor and later ones become SecondaryActors, each
            // with its :2 suffix dropped.
            Assert.Equal(new[] { "lShldr", "chest" }, bend.SecondaryActors);
            // posBulge turns on the left bulge and its map, negBulge the right.
            PoserChannel side = hand.Channels[1];
            // Bulge map names are built as bulgeLeft_ or bulgeRight_ followed by the channel's
            // internal name, so jointx_lForeArm gives bulgeLeft_jointx_lForeArm.
            Assert.Equal(new object[] { true, false, "bulgeLeft_jointx_lForeArm", null },
                new object[] { bend.DoBulgeLeft, bend.DoBulgeRight, bend.LeftBulgeMap, bend.RightBulgeMap });
            Assert.Equal(new object[] { false, true, null, "bulgeRight_jointz" },
                new object[] { side.DoBulgeLeft, side.DoBulgeRight, side.LeftBulgeMap, side.RightBulgeMap });
            // getLastActor is the only way to reach the last actor, which no later actor line
            // closes.
            Assert.Equal("Right Hand", FigureParseMachine.getLastActor().DisplayName);
        }

        [Fact]
        public void CwmReaderReadsPointWeightsInACommaCulture()
        {
            InCulture("de-DE", () =>
            {
                // In de-DE, 0.5 would parse as 5 if the reader used the current culture, so the
                // expected 0.5 and 0.25 show that a point is used.
                CarraraParseMachine.StartCwmReader();
                foreach (string l in new[]
                {
                    "JLst \"2,hip,abdomen\"", "Actr", "name \"hip\"", "vcnt 1", "jDta", "wcnt 1", "rotX 0", "rotY -1", "rotZ -1",
                    "sscl -1", "curv -1", "bulg 0", "nBlX -1", "nBlY -1", "nBlZ -1", "pBlX -1", "pBlY -1", "pBlZ -1",
                    "SkiD {", "prmJ 1", "join 1,1", "weig 8,0.5,0,0,0,0,0,0,0.25",
                })
                    Assert.Null(CarraraParseMachine.ProcessLine(l));
                CarraraVertex v = Assert.Single(CarraraParseMachine.getLastActor().vlist);
                // weig 8 followed by eight values gives one array of eight for the single vertex
                // that vcnt 1 declares.
                Assert.Equal(new[] { 0.5, 0, 0, 0, 0, 0, 0, 0.25 }, Assert.Single(v.weig));
            });
        }

        [Fact]
        public void ParentStaysOnAVertexOnlyWithAPartialWeight()
        {
            // byId maps joint ids to actor names, and actors gives each actor's vertex count.
            Dictionary<string, CarraraActor> actors = new Dictionary<string, CarraraActor>
            {
                { "hip", new CarraraActor { vcnt = 3 } },
                { "abdomen", new CarraraActor { vcnt = 2 } },
            };
            Dictionary<int, string> byId = new Dictionary<int, string> { { 1, "hip" }, { 2, "abdomen" } };

            // The form is never shown here; getPrmJ and scrubJointList are called on it directly.
            using (Form1 f = new Form1())
            {
                foreach (double parentWeight in new[] { 1.0, 0.5 })
                {
                    CarraraVertex v = new CarraraVertex { prmJ = 2 };
                    v.join.AddRange(new[] { 1, 2 });
                    v.weig.Add(new double[] { parentWeight, 0, 0, 0, 0, 0, 0, 0 });
                    v.weig.Add(new double[] { 1, 0, 0, 0, 0, 0, 0, 0 });

                    int prmJ = f.getPrmJ(v, actors, byId, 1);
                    f.scrubJointList(2, 1, actors, byId, v);

                    // With parent weight 1.0, the primary joint moves to 2 (abdomen) and hip is
                    // dropped from join. With 0.5, hip stays as primary and both joints remain.
                    // Either way weig is trimmed along with join and keeps the abdomen row last.
                    Assert.Equal(parentWeight == 1.0 ? 2 : 1, prmJ);
                    Assert.Equal(parentWeight == 1.0 ? new[] { 2 } : new[] { 1, 2 }, v.join);
                    Assert.Equal(v.join.Count, v.weig.Count);
                    Assert.Equal(1.0, v.weig.Last()[0]);
                }
            }
        }
    }
}
