/*
 * Converts Poser figure weight maps into Carrara skinning data and writes a copy of the Carrara
 * file that holds the converted data. The two buttons store file paths in labels. Go_Click reads
 * the .cr2 through loadPoserFigure and the Carrara file through CarraraParseMachine, which yields
 * the joint id to name sequence. convertWeights then builds a CarraraActor for each Poser actor
 * that has weights and a matching Carrara joint: getJoints fixes its slot layout, and getJointList
 * and getWeightList fill one vertex record per Poser vertex. Go_Click streams the Carrara file
 * again, rewriting SkiD blocks from those records, and runs on the UI thread throughout, using
 * Application.DoEvents to repaint status.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace FixPoseChannels
{
    public partial class Form1 : Form
    {

        //Process: Load Carrara Weightmap (export via file text menu item.)
        //Load Poser weightmap (Document->Export with the option to include all morphs, not sure if I need them.)

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the chosen Carrara file path in the Figure label. Go_Click reads it both as an
        /// input and to name the output file. Cancelling the dialog leaves the label unchanged.
        /// </summary>
        private void SelectFigure_Click(object sender, EventArgs e)
        {
            OpenFileDialog oFD = new OpenFileDialog();
            if (oFD.ShowDialog() == DialogResult.OK)
            {
                Figure.Text = oFD.FileName;
            }
        }

        /// <summary>
        /// Stores the chosen Poser .cr2 path in the cr2file label for Go_Click. Cancelling keeps
        /// the previous text.
        /// </summary>
        private void SelectPose_Click(object sender, EventArgs e)
        {
            OpenFileDialog oFD = new OpenFileDialog();
            if (oFD.ShowDialog() == DialogResult.OK)
            {
                cr2file.Text = oFD.FileName;
            }
        }

        /// <summary>
        /// Runs the whole conversion in three passes. It parses the .cr2, then reads the Carrara
        /// file once to collect joint ids, then reads it a second time and copies it line by line
        /// to the output. Only SkiD blocks whose joint and vertex resolve to converted data are
        /// rewritten.
        /// </summary>
        private void Go_Click(object sender, EventArgs e)
        {
            // The labels hold "car" and "cr2" until both files are picked.
            if (!File.Exists(Figure.Text) || !File.Exists(cr2file.Text))
            {
                MessageBox.Show("Select a Carrara file and a Poser figure first.", "Inject Weight Map");
                return;
            }

            //Load the poser figure.
            PoserFigure figure = loadPoserFigure(cr2file.Text);

            // Load the Carrara joints.

            // Step 1: Load the Car files!
            Status.Text = "Getting Carrara joint offsets.";
            // StartFigureFinder is called before any line is fed to the parser. The joint sequence
            // it builds is read only after the last line has been processed.
            using (StreamReader reader = File.OpenText(Figure.Text))
            {
                CarraraParseMachine.StartFigureFinder();
                string line = reader.ReadLine();
                while (line != null)
                {
                    CarraraParseMachine.ProcessLine(line);
                    if (CarraraParseMachine._lastJoint != "")
                    {
                        Status.Text = "Found joint: " + CarraraParseMachine._lastJoint;
                    }
                    line = reader.ReadLine();
                }
            }
            // byId maps each Carrara joint id to its name, and byName is its inverse, used to find
            // a Poser actor's Carrara joint. Dictionary.Add throws ArgumentException if two ids
            // carry the same name.
            Dictionary<int, string> byId = CarraraParseMachine._jointSequence;
            Dictionary<string, int> byName = new Dictionary<string, int>();
            foreach (int id in byId.Keys)
            {
                byName.Add(byId[id], id);
            }

            //Convert the poser weight maps into carrara style weight maps.

            Dictionary<string, CarraraActor> carraraActors = convertWeights(figure, byName, byId);

            // Rewrites the CAR file replacing the joints with the converted data.

            Status.Text = "Injecting CAR File.";
            // All work runs on the UI thread, so DoEvents is what lets the status label repaint
            // before the long rewrite starts.
            Application.DoEvents();
            // The output is written next to the Carrara file with "_converted" before the
            // extension, so body.car becomes body_converted.car. File.CreateText overwrites any
            // existing file of that name.
            using (StreamReader origFigure = File.OpenText(Figure.Text))
            using (StreamWriter writer = File.CreateText(Path.Combine(Path.GetDirectoryName(Figure.Text), Path.GetFileNameWithoutExtension(Figure.Text) + "_converted" + Path.GetExtension(Figure.Text))))
            {
                string line = origFigure.ReadLine();
                while (line != null)
                {
                    // Contains finds the marker anywhere in the line, but the header is always
                    // written back as exactly "SkiD {" followed by a fixed "chan 8" line.
                    if (line.Contains("SkiD {"))
                    {
                        writer.WriteLine("SkiD {");
                        writer.WriteLine("chan 8");
                        string l3;
                        string l4;
                        string l5;
                        // A block is read as six fixed lines after the header. The first and the
                        // fifth are dropped, and "chan 8" and "}" take their places on output. l3
                        // to l5 are kept for the fallback paths, and l6 is the FigI line. If the
                        // file ends inside a block, l6 is null and Replace throws.
                        origFigure.ReadLine();
                        l3 = origFigure.ReadLine();
                        l4 = origFigure.ReadLine();
                        l5 = origFigure.ReadLine();
                        origFigure.ReadLine();
                        string l6 = origFigure.ReadLine();
                        // Removing "FigI" and splitting on commas gives the joint number and the
                        // vertex number. For example, "FigI 5,12" yields jointId 4 and vertexNum
                        // 12, since byId is keyed by the number minus one. int.Parse throws
                        // FormatException on anything that is not numeric.
                        string[] items = l6.Replace("FigI", "").Trim().Split(new char[] {','});
                        int jointId = int.Parse(items[0].Trim()) - 1;
                        int vertexNum = int.Parse(items[1].Trim());
                        // The block is rewritten only when the joint id is known, the joint has a
                        // converted actor, and the vertex index lies within that actor's vlist. In
                        // every other case l3 to l5 and the FigI line are written back unchanged.
                        if (byId.ContainsKey(jointId))
                        {
                            string jname = byId[jointId];
                            if (carraraActors.ContainsKey(jname))
                            {
                                Status.Text = "Injecting joint: " + jname;
                                Application.DoEvents();
                                CarraraActor cactor = carraraActors[jname];
                                if (vertexNum >= 0 && vertexNum < cactor.vlist.Count)
                                {
                                    
                                    CarraraVertex vertex = cactor.vlist[vertexNum];
                                    writer.Write("prmJ ");
                                    // getPrmJ reads the full joint list, so it must run before
                                    // scrubJointList, which may remove the parent. The join and
                                    // weig lines written next then reflect the scrubbed lists.
                                    writer.WriteLine(getPrmJ(vertex, carraraActors, byId, cactor.parent));
                                    scrubJointList(jointId, cactor.parent, carraraActors, byId, vertex);
                                    writer.Write("join ");
                                    // The join line is the count followed by each joint id, for
                                    // example "join 2,3,5".
                                    writer.Write(vertex.join.Count);
                                    foreach (int j in vertex.join)
                                    {
                                        writer.Write(",");
                                        writer.Write(j);
                                    }
                                    writer.WriteLine("");
                                    writer.Write("weig ");
                                    // weig lists every slot of every joint's array, in join order,
                                    // so its count is the number of arrays times chan. Two joints
                                    // with chan 8 give 16 values.
                                    writer.Write(vertex.weig.Count * CarraraVertex.chan);
                                    foreach (double[] w in vertex.weig)
                                    {
                                        foreach (double x in w) {
                                            writer.Write(",");
                                            // InvariantCulture keeps '.' as the decimal separator
                                            // whatever the user's locale.
                                            writer.Write(x.ToString(CultureInfo.InvariantCulture));
                                        }
                                    }
                                    writer.WriteLine("");
                                    writer.WriteLine("}");
                                    // The original FigI line closes the block unchanged, so the
                                    // joint and vertex reference stays as it was.
                                    writer.WriteLine(l6);
                                }
                                else
                                {
                                    writer.WriteLine(l3);
                                    writer.WriteLine(l4);
                                    writer.WriteLine(l5);
                                    writer.WriteLine("}");
                                    writer.WriteLine(l6);
                                }
                            }
                            else
                            {
                                writer.WriteLine(l3);
                                writer.WriteLine(l4);
                                writer.WriteLine(l5);
                                writer.WriteLine("}");
                                writer.WriteLine(l6);
                            }
                        }
                        else
                        {
                            writer.WriteLine(l3);
                            writer.WriteLine(l4);
                            writer.WriteLine(l5);
                            writer.WriteLine("}");
                            writer.WriteLine(l6);
                        }

                    }
                    else
                    {
                        // Lines outside SkiD blocks are copied verbatim.
                        writer.WriteLine(line);
                    }
                    line = origFigure.ReadLine();
                }
            }
            MessageBox.Show("All done!", "Inject Weight Map");
            Status.Text = "Ready...";
            Application.DoEvents();
        }

        // Digest the .cr2 file into a list of actors (parts of the model).
        public PoserFigure loadPoserFigure(string CR2File)
        {
            PoserFigure figure = new PoserFigure();
            Status.Text = "Reading CR2 File.";
            Application.DoEvents();
            using (StreamReader reader = File.OpenText(CR2File))
            {
                // FigureParseMachine is driven through static calls. Start begins the parse, and
                // ProcessLine returns a non-null actor only on the lines where it hands one back,
                // so actors are appended in the order they are returned.
                FigureParseMachine.Start();
                string line = reader.ReadLine();
                while (line != null)
                {
                    PoserActor actor = FigureParseMachine.ProcessLine(line);
                    if (actor != null)
                    {
                        figure.Actors.Add(actor);
                        Status.Text = "Read " + actor.DisplayName;
                        Application.DoEvents();
                    }
                    line = reader.ReadLine();
                }
            }
            {
                // getLastActor is called once after the final line. Its result, when non-null, is
                // appended after every actor returned during the loop.
                PoserActor actor = FigureParseMachine.getLastActor();
                if (actor != null)
                {
                    figure.Actors.Add(actor);
                }
                // fixupOtherActors must run before convertWeights, because getJoints reads the
                // DoBulge flags that it sets.
                fixupOtherActors(figure);
                return figure;
            }
        }

        // goes through the list of carrarajointdata's 
        /// <returns>List of CarraraActors - so I can output as .car file.</returns>
        public Dictionary<string,CarraraActor> convertWeights(PoserFigure figure, Dictionary<string,int> carraraJointLookup, Dictionary<int,string> carraraJointNameLookup)
        {
            // Makes two passes over the Poser actors. The first creates a CarraraActor for each
            // actor that has weight maps and a Carrara joint of the same name, and fixes its
            // parent, vertex count and slot layout. The second pass builds the vertices. It needs
            // the first pass complete, because getWeightList reads the slot layout of other
            // joints' actors.
            Status.Text = "Converting weights to Carrara format";
            Application.DoEvents();
            Dictionary<string, CarraraActor> carraraActors = new Dictionary<string, CarraraActor>();
            for (var i = 0; i < figure.Actors.Count; i++)
            {
                var actor = figure.Actors[i];
                if (actor.Weights.Count > 0 && carraraJointLookup.ContainsKey(actor.InternalName))
                {
                    var joint = carraraJointLookup[actor.InternalName];
                    var carraraActor = new CarraraActor();
                    // Keyed by the Poser internal name, which is also the Carrara joint name. Add
                    // throws if two actors share a name.
                    carraraActors.Add(actor.InternalName, carraraActor);
                    Status.Text = "Adding " + actor.DisplayName;
                    Application.DoEvents();
                    carraraActor.displayName = actor.DisplayName;
                    carraraActor.name = actor.InternalName;
                    // The parent is the Carrara id of the Poser parent when that parent is a
                    // Carrara joint. Otherwise it is the id just below this joint, so joint 7 gets
                    // parent 6.
                    if (carraraJointLookup.ContainsKey(actor.Parent))
                    {
                        carraraActor.parent = carraraJointLookup[actor.Parent];
                    }
                    else
                    {
                        carraraActor.parent = joint - 1;
                    }
                    // The vertex count comes from the first weight map. Every map later read by
                    // vertex index must have at least that many entries.
                    carraraActor.vcnt = actor.Weights[0].Count;
                    getJoints(actor, carraraActor);
                }
            }
            for (var i = 0; i < figure.Actors.Count; i++)
            {
                var actor = figure.Actors[i];
                if (carraraActors.ContainsKey(actor.InternalName))
                {
                    var carraraActor = carraraActors[actor.InternalName];
                    Status.Text = "Converting " + actor.DisplayName;
                    Application.DoEvents();
                    if (actor.Weights.Count > 0)
                    {
                        // A vertex's index in vlist is the vertex number that the second FigI
                        // value selects in Go_Click.
                        for (var vertexNum = 0; vertexNum < actor.Weights[0].Count; vertexNum++)
                        {
                            // Vertices are added in order, so each vlist index equals its vertex
                            // number. Each vertex starts with its own joint as prmJ. getJointList
                            // must fill join before getWeightList, which appends one weight array
                            // per entry in join.
                            CarraraVertex vertex = new CarraraVertex();
                            carraraActor.vlist.Add(vertex);
                            vertex.prmJ = carraraJointLookup[actor.InternalName];
                            getJointList(figure, actor, carraraJointLookup, vertex.join);
                            getWeightList(figure, carraraActors, carraraJointNameLookup, actor, carraraActor, vertex, vertexNum);
                        }
                    }
                }
            }
            return carraraActors;
        }

        /// <summary>
        /// Drops joints whose weights do not matter for this vertex, and always keeps myJoint. The
        /// parent is dropped when each of its rotation slots is at most 0.001 or at least 0.999, so
        /// a parent weighted fully at 1.0 goes. Any other joint is dropped only when each rotation
        /// slot is at most 0.001. For example, a non-parent with rotX weight 0.3 stays.
        /// </summary>
        public void scrubJointList(int myJoint, int parent, Dictionary<string, CarraraActor> carraraActors,
            Dictionary<int, string> carraraJointSequence, CarraraVertex vertex)
        {
            // Remove the joint from its own record.
            // If I'm not bending in X - Y or Z with respect to my parent I'm not attached to them. Remove the parent reference.
            
            List<int> joints = new List<int>();
            // Removals are collected first and applied after the loop, because removing from
            // vertex.join while foreach enumerates it would throw InvalidOperationException.
            List<double[]> weights = new List<double[]>();

            foreach (int joint in vertex.join)
                if (joint != myJoint)
                {
                    // The joint's slot layout comes from its own CarraraActor. A joint id with no
                    // name in the sequence, or a name with no converted actor, throws
                    // KeyNotFoundException.
                    CarraraActor cActor = carraraActors[carraraJointSequence[joint]];
                    if (joint == parent)
                    {
                        if (jointWeightsIrrelevant(cActor, vertex, joint, true))
                        {
                            joints.Add(joint);
                            // Arrays are paired by position, so weig[i] belongs to join[i], the
                            // order in which getWeightList appended them.
                            weights.Add(vertex.weig[vertex.join.IndexOf(joint)]);
                        }
                    }
                    else
                    {
                        if (jointWeightsIrrelevant(cActor, vertex, joint, false))
                        {
                            joints.Add(joint);
                            weights.Add(vertex.weig[vertex.join.IndexOf(joint)]);
                        }
                    }
                }

            foreach (int joint in joints)
                vertex.join.Remove(joint);

            // List.Remove compares arrays by reference, so this removes exactly the arrays
            // collected above, even when two arrays hold equal values.
            foreach (double[] weight in weights)
                vertex.weig.Remove(weight);
        }

        /// <summary>
        /// Walks the joint list, which getJointList sorted in ascending order. The parent is
        /// returned if it is met first, has vertices, and has a rotation slot strictly between
        /// 0.001 and 0.999; otherwise prmJ is returned. Example: with join [3,5,7] and prmJ 5, a
        /// parent 3 with rotX weight 0.5 gives 3, but a weight of 1.0 gives 5. A parent of 7 is
        /// never reached, because 5 returns first.
        /// </summary>
        public int getPrmJ(CarraraVertex vertex, Dictionary<string, CarraraActor> carraraActors, Dictionary<int, string> carraraJointList, int parent)
        {
            foreach (int joint in vertex.join)
            {
                if (joint == parent)
                {
                    CarraraActor p = carraraActors[carraraJointList[joint]];
                    if (p.vcnt > 0 && !jointWeightsIrrelevant(p, vertex, joint, true))
                        return joint;
                }

                if (joint == vertex.prmJ)
                    return joint;
            }

            return vertex.prmJ;
        }

        /// <summary>
        /// Returns false as soon as one of the actor's defined rotation slots (rotX, rotY, rotZ;
        /// bulge slots are not checked) carries weight in this joint's array. With exclude1, only
        /// partial weights count, strictly between 0.001 and 0.999. Without it, anything above
        /// 0.001 counts. A single slot at 1.0 is therefore irrelevant with exclude1 and relevant
        /// without it.
        /// </summary>
        private bool jointWeightsIrrelevant(CarraraActor actor, CarraraVertex vertex, int joint, bool exclude1)
        {
            // joint must be present in vertex.join; otherwise IndexOf gives -1 and the array
            // access below throws.
            int j = vertex.join.IndexOf(joint);
            if (exclude1)
            {
                if (actor.jointData.rotX >= 0)
                    if (vertex.weig[j][actor.jointData.rotX] > 0.001 && vertex.weig[j][actor.jointData.rotX] < 0.999)
                        return false;
                if (actor.jointData.rotY >= 0)
                    if (vertex.weig[j][actor.jointData.rotY] > 0.001 && vertex.weig[j][actor.jointData.rotY] < 0.999)
                        return false;
                if (actor.jointData.rotZ >= 0)
                    if (vertex.weig[j][actor.jointData.rotZ] > 0.001 && vertex.weig[j][actor.jointData.rotZ] < 0.999)
                        return false;
            }
            else
            {
                if (actor.jointData.rotX >= 0)
                    if (vertex.weig[j][actor.jointData.rotX] > 0.001)
                        return false;
                if (actor.jointData.rotY >= 0)
                    if (vertex.weig[j][actor.jointData.rotY] > 0.001)
                        return false;
                if (actor.jointData.rotZ >= 0)
                    if (vertex.weig[j][actor.jointData.rotZ] > 0.001)
                        return false;
            }

            return true;
        }

        /// <summary>
        /// Returns 1 when any channel's internal name is exactly "curve", and -1 otherwise.
        /// </summary>
        private int getCurve(PoserActor actor)
        {
            foreach (PoserChannel channel in actor.Channels)
            {
                if (channel.InternalName == "curve")
                {
                        return 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Linear search by internal name that returns the first match, or null if there is none.
        /// </summary>
        private PoserActor getActor(string Name, PoserFigure figure)
        {
            foreach (PoserActor actor in figure.Actors)
            {
                if (actor.InternalName == Name)
                {
                    return actor;
                }
            }
            return null;
        }

        /// <summary>
        /// For each actor, finds channels that bulge and whose OtherActor names the actor's parent.
        /// For each one, it turns bulging on for the actor's own channel on the same axis, matched
        /// by ItemName jointX, jointY or jointZ, and names that channel's bulge maps bulgeLeft_ or
        /// bulgeRight_ plus the axis. Those names are later looked up as weight maps, and a name
        /// with no matching map leaves its slots at zero.
        /// </summary>
        private void fixupOtherActors(PoserFigure figure)
        {
            // Carrara dosen't have a "OtherActor" - make all the bendy toobz look in the right directions, bent correctly.
            // Entities that change the shape of part of a different entity.
            foreach (PoserActor actor in figure.Actors)
            {
                PoserChannel xJoint = getXJoint(actor);
                PoserChannel yJoint = getYJoint(actor);
                PoserChannel zJoint = getZJoint(actor);

                // Twist channels get no bulge settings here. getXJoint and the matching Y and Z
                // lookups return a twist channel when it comes before the joint channel.
                if (xJoint != null)
                    if (xJoint.InternalName.Contains("twist"))
                        xJoint = null;
                if (yJoint != null)
                    if (yJoint.InternalName.Contains("twist"))
                        yJoint = null;
                if (zJoint != null)
                    if (zJoint.InternalName.Contains("twist"))
                        zJoint = null;

                foreach (PoserChannel channel in actor.Channels)
                {
                    // OtherActor.Contains is a case-sensitive substring test, so a parent whose
                    // name appears inside a longer actor name also matches.
                    if (channel.OtherActor != null && channel.OtherActor.Contains(actor.Parent) && channel.DoBulge)
                    {
                        if (channel.ItemName == "jointX")
                        {
                            if (xJoint != null)
                            {
                                // The X channel is updated even when it already bulges, which
                                // resets its map names. Y and Z are changed only when they are not
                                // yet bulging.
                                xJoint.DoBulge = true;
                                xJoint.LeftBulgeMap = "bulgeLeft_xjoint";
                                xJoint.RightBulgeMap = "bulgeRight_xjoint";
                            }
                        }
                        else if (channel.ItemName == "jointY")
                        {
                            if (yJoint != null && yJoint.DoBulge == false)
                            {
                                yJoint.DoBulge = true;
                                yJoint.LeftBulgeMap = "bulgeLeft_yjoint";
                                yJoint.RightBulgeMap = "bulgeRight_yjoint";
                            }
                        }
                        else if (channel.ItemName == "jointZ")
                        {
                            if (zJoint != null && zJoint.DoBulge == false)
                            {
                                zJoint.DoBulge = true;
                                zJoint.LeftBulgeMap = "bulgeLeft_zjoint";
                                zJoint.RightBulgeMap = "bulgeRight_zjoint";
                            }
                        }
                    }
                }
            }
        }

        // Uses the joint definitions to find all the joints this may influence.
        private void getJointList(PoserFigure figure, PoserActor actor, Dictionary<string, int> carraraJointLookup, List<int> joints)
        {
            // Names come from OtherActor and SecondaryActors of channels whose internal name
            // contains an underscore, and each name is kept once.
            List<string> actors = new List<string>();
            foreach (PoserChannel channel in actor.Channels)
            {
                if (channel.InternalName.Contains("_"))
                {
                    if (channel.OtherActor != null)
                        if (!actors.Contains(channel.OtherActor))
                            actors.Add(channel.OtherActor);
                    foreach (string sName in channel.SecondaryActors)
                    {
                        if (!actors.Contains(sName))
                        {
                            actors.Add(sName);
                        }
                    }
                }
            }
            // The actor's own joint is added only when it has weight maps. The indexer throws if
            // the name is not a Carrara joint, which convertWeights checks before calling.
            if (actor.Weights.Count > 0)
            {
                joints.Add(carraraJointLookup[actor.InternalName]);
            }
            foreach (string actorName in actors)
            {
                PoserActor myActor = getActor(actorName, figure);
                if (myActor != null)
                {
                    // A referenced actor counts only when it exists, has weight maps and is a
                    // Carrara joint. This is the same test convertWeights uses to create a
                    // CarraraActor, so every id added here has one.
                    if (myActor.Weights.Count > 0 && carraraJointLookup.ContainsKey(actorName))
                    {
                        int j = carraraJointLookup[actorName];
                        if (!joints.Contains(j))
                        {
                            joints.Add(j);
                        }
                    }
                }
            }
            // Sorting in ascending order fixes the order in which getPrmJ meets the parent and
            // prmJ. It also fixes the order of the weight arrays that getWeightList appends.
            joints.Sort();
        }

        /// <summary>
        /// Returns the first channel named jointx or twistx, or null if that channel has no weight
        /// map. The search stops at the first name match even when a later one has a map.
        /// </summary>
        private PoserChannel getXJoint(PoserActor actor)
        {
            foreach (PoserChannel channel in actor.Channels)
            {
                if (channel.InternalName == "jointx" || channel.InternalName == "twistx")
                {
                    if (channel.WeightMap == null)
                        return null;
                    return channel;
                }
            }
            return null;
        }

        /// <summary>
        /// Same rule as getXJoint for jointy and twisty.
        /// </summary>
        private PoserChannel getYJoint(PoserActor actor)
        {
            foreach (PoserChannel channel in actor.Channels)
            {
                if (channel.InternalName == "jointy" || channel.InternalName == "twisty")
                {
                    if (channel.WeightMap == null)
                        return null;
                    return channel;
                }
            }
            return null;
        }

        /// <summary>
        /// Same rule as getXJoint for jointz and twistz.
        /// </summary>
        private PoserChannel getZJoint(PoserActor actor)
        {
            foreach (PoserChannel channel in actor.Channels)
            {
                if (channel.InternalName == "jointz" || channel.InternalName == "twistz")
                {
                    if (channel.WeightMap == null)
                        return null;
                    return channel;
                }
            }
            return null;
        }

        private PoserChannel getSmoothScale(PoserActor actor)
        {
            foreach (PoserChannel channel in actor.Channels)
            {
                if (channel.InternalName == "jointz" || channel.InternalName == "twistz")
                {
                    if (channel.WeightMap == null)
                        return null;
                    return channel;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first of the actor's maps with this name. A null name, as when a channel has
        /// no bulge map set, gives null.
        /// </summary>
        private WeightMap getWeightMap(PoserActor actor, string Name)
        {
            if (Name == null)
                return null;
            foreach (WeightMap map in actor.Weights)
            {
                if (map.Name == Name)
                    return map;
            }
            return null;
        }

        /// <summary>
        /// Lays out this actor's weight slots in a fixed order: X rotation and its two bulge slots,
        /// then the Z channel, then the Y channel. The Z channel fills the rotY slots and the Y
        /// channel the rotZ slots. Unused slots are -1. Example: X with bulge, Z without, and Y
        /// with bulge gives rotX 0, nBlX 1, pBlX 2, rotY 3, rotZ 4, nBlZ 5, pBlZ 6, and wcnt 7. With
        /// all three bulging, the Y bulge slots stay -1, so wcnt stays within the chan (8) slots.
        /// </summary>
        private void getJoints(PoserActor poserActor, CarraraActor carraraActor)
        {
            // Each actor should be laid out only once. A non-zero wcnt means this actor has
            // already been through here, and Debugger.Break stops in an attached debugger.
            if (carraraActor.jointData.wcnt != 0)
                Debugger.Break();

            carraraActor.jointData.wcnt = 0;
            carraraActor.jointData.bulg = 0;
            // curv and sscl are set to -1 and are not assigned anywhere below.
            carraraActor.jointData.curv = -1;
            carraraActor.jointData.sscl = -1;

            PoserChannel xJoint = getXJoint(poserActor);
            // Z is placed before Y, which is why the Z channel takes the rotY slots and the Y
            // channel the rotZ slots.
            PoserChannel zJoint = getZJoint(poserActor);
            PoserChannel yJoint = getYJoint(poserActor);

            if (xJoint != null)
            {
                carraraActor.jointData.rotX = 0;
                carraraActor.jointData.wcnt += 1;
                if (xJoint.DoBulge)
                {
                    carraraActor.jointData.bulg = 1;
                    carraraActor.jointData.nBlX = carraraActor.jointData.wcnt;
                    carraraActor.jointData.wcnt += 1;
                    carraraActor.jointData.pBlX = carraraActor.jointData.wcnt;
                    carraraActor.jointData.wcnt += 1;
                }
                else
                {
                    carraraActor.jointData.nBlX = -1;
                    carraraActor.jointData.pBlX = -1;
                }
            }
            else
            {
                carraraActor.jointData.rotX = -1;
                carraraActor.jointData.nBlX = -1;
                carraraActor.jointData.pBlX = -1;
            }
            if (zJoint != null)
            {
                carraraActor.jointData.rotY = carraraActor.jointData.wcnt;
                carraraActor.jointData.wcnt += 1;
                if (zJoint.DoBulge)
                {
                    carraraActor.jointData.bulg = 1;
                    carraraActor.jointData.nBlY = carraraActor.jointData.wcnt;
                    carraraActor.jointData.wcnt += 1;
                    carraraActor.jointData.pBlY = carraraActor.jointData.wcnt;
                    carraraActor.jointData.wcnt += 1;
                }
                else
                {
                    carraraActor.jointData.nBlY = -1;
                    carraraActor.jointData.pBlY = -1;
                }
            }
            else
            {
                carraraActor.jointData.rotY = -1;
                carraraActor.jointData.nBlY = -1;
                carraraActor.jointData.pBlY = -1;
            }
            if (yJoint != null)
            {
                carraraActor.jointData.rotZ = carraraActor.jointData.wcnt;
                carraraActor.jointData.wcnt += 1;
                // The bulge pair needs two more of the chan slots, which are all taken when X and
                // Z bulge too.
                if (yJoint.DoBulge && carraraActor.jointData.wcnt + 2 <= CarraraVertex.chan)
                {
                    carraraActor.jointData.bulg = 1;
                    carraraActor.jointData.nBlZ = carraraActor.jointData.wcnt;
                    carraraActor.jointData.wcnt += 1;
                    carraraActor.jointData.pBlZ = carraraActor.jointData.wcnt;
                    carraraActor.jointData.wcnt += 1;
                }
                else
                {
                    carraraActor.jointData.nBlZ = -1;
                    carraraActor.jointData.pBlZ = -1;
                }
            }
            else
            {
                carraraActor.jointData.rotZ = -1;
                carraraActor.jointData.nBlZ = -1;
                carraraActor.jointData.pBlZ = -1;
            }
        }

        /// <summary>
        /// Finds this actor's first X channel that acts on the named actor. OtherActor must contain
        /// the name as a substring, the internal name must contain an underscore, and ItemName must
        /// be jointX or twistX. As with getXJoint, a match without a weight map ends the search
        /// with null.
        /// </summary>
        private PoserChannel getOtherXJoint(PoserActor actor, string name)
        {
            foreach (PoserChannel channel in actor.Channels)
            {
                if (channel.OtherActor != null)
                    if (channel.OtherActor.Contains(name))
                        if (channel.InternalName.Contains("_"))
                            if (channel.ItemName == "jointX" || channel.ItemName == "twistX")
                            {
                                if (channel.WeightMap == null)
                                    return null;
                                return channel;
                            }
            }
            return null;
        }

        /// <summary>
        /// Same rule as getOtherXJoint for jointY and twistY.
        /// </summary>
        private PoserChannel getOtherYJoint(PoserActor actor, string name)
        {
            foreach (PoserChannel channel in actor.Channels)
            {
                if (channel.OtherActor != null)
                    if (channel.OtherActor.Contains(name))
                        if (channel.InternalName.Contains("_"))
                            if (channel.ItemName == "jointY" || channel.ItemName == "twistY")
                            {
                                if (channel.WeightMap == null)
                                    return null;
                                return channel;
                            }
            }
            return null;
        }

        /// <summary>
        /// Same rule as getOtherXJoint for jointZ and twistZ.
        /// </summary>
        private PoserChannel getOtherZJoint(PoserActor actor, string name)
        {
            foreach (PoserChannel channel in actor.Channels)
            {
                if (channel.OtherActor != null)
                    if (channel.OtherActor.Contains(name))
                        if (channel.InternalName.Contains("_"))
                            if (channel.ItemName == "jointZ" || channel.ItemName == "twistZ")
                            {
                                if (channel.WeightMap == null)
                                    return null;
                                return channel;
                            }
            }
            return null;
        }

        private PoserChannel getOtherScale(PoserActor actor, string name)
        {
            return null;
        }

        /// <summary>
        /// Appends one array of chan weights to vertex.weig for each joint in vertex.join, in the
        /// same order. The primary joint takes values from this actor's own axis channels, placed
        /// by this actor's slot layout. Any other joint takes values from this actor's channels
        /// that name that joint, placed by that joint's own layout, which is the layout
        /// jointWeightsIrrelevant later reads. Slots with no map stay 0.
        /// </summary>
        private void getWeightList(PoserFigure figure, Dictionary<string, CarraraActor> CarraraActors, Dictionary<int, string> carraraJointNameLookup, PoserActor actor, CarraraActor carraraActor, CarraraVertex vertex, int vertexNum)
        {
            foreach (int joint in vertex.join)
            {
                WeightMap xJointMap = null;
                WeightMap zJointMap = null;
                WeightMap yJointMap = null;

                WeightMap xJointRightBulge = null;
                WeightMap zJointRightBulge = null;
                WeightMap yJointRightBulge = null;

                WeightMap xJointLeftBulge = null;
                WeightMap zJointLeftBulge = null;
                WeightMap yJointLeftBulge = null;

                WeightMap sJointScale = null;

                double[] nums = new double[CarraraVertex.chan];
                vertex.weig.Add(nums);
                // For the primary joint, each main map's Math is also copied to the vertex: X goes
                // to MathX, the Z channel to MathY and the Y channel to MathZ, matching the slot
                // swap in getJoints.
                if (joint == vertex.prmJ)
                {
                    PoserChannel XJoint = getXJoint(actor);
                    PoserChannel YJoint = getYJoint(actor);
                    PoserChannel ZJoint = getZJoint(actor);
                    if (XJoint != null)
                    {
                        xJointMap = getWeightMap(actor, XJoint.WeightMap);
                        xJointRightBulge = getWeightMap(actor, XJoint.RightBulgeMap);
                        xJointLeftBulge = getWeightMap(actor, XJoint.LeftBulgeMap);
                        if (xJointMap != null)
                        {
                            vertex.MathX = xJointMap.Math;
                        }
                    }
                    if (ZJoint != null)
                    {
                        zJointMap = getWeightMap(actor, ZJoint.WeightMap);
                        zJointRightBulge = getWeightMap(actor, ZJoint.RightBulgeMap);
                        zJointLeftBulge = getWeightMap(actor, ZJoint.LeftBulgeMap);
                        if (zJointMap != null)
                        {
                            vertex.MathY = zJointMap.Math;
                        }
                    }
                    if (YJoint != null)
                    {
                        yJointMap = getWeightMap(actor, YJoint.WeightMap);
                        yJointRightBulge = getWeightMap(actor, YJoint.RightBulgeMap);
                        yJointLeftBulge = getWeightMap(actor, YJoint.LeftBulgeMap);
                        if (yJointMap != null)
                        {
                            vertex.MathZ = yJointMap.Math;
                        }
                    }
                    if (carraraActor.jointData.rotX != -1)
                        if (xJointMap != null)
                        {
                            // vertexNum indexes each map's weights, so a map with fewer entries
                            // than the actor's first map throws here.
                            nums[carraraActor.jointData.rotX] = xJointMap.Weights[vertexNum];
                        }
                    if (carraraActor.jointData.nBlX != -1)
                        if (xJointRightBulge != null)
                        {
                            // Right bulge maps fill the nBl slots and left bulge maps fill the pBl
                            // slots.
                            nums[carraraActor.jointData.nBlX] = xJointRightBulge.Weights[vertexNum];
                        }
                    if (carraraActor.jointData.pBlX != -1)
                        if (xJointLeftBulge != null)
                        {
                            nums[carraraActor.jointData.pBlX] = xJointLeftBulge.Weights[vertexNum];
                        }
                    if (carraraActor.jointData.rotY != -1)
                        if (zJointMap != null)
                        {
                            nums[carraraActor.jointData.rotY] = zJointMap.Weights[vertexNum];
                        }
                    if (carraraActor.jointData.nBlY != -1)
                        if (zJointRightBulge != null)
                        {
                            nums[carraraActor.jointData.nBlY] = zJointRightBulge.Weights[vertexNum];
                        }
                    if (carraraActor.jointData.pBlY != -1)
                        if (zJointLeftBulge != null)
                        {
                            nums[carraraActor.jointData.pBlY] = zJointLeftBulge.Weights[vertexNum];
                        }
                    if (carraraActor.jointData.rotZ != -1)
                        if (yJointMap != null)
                        {
                            nums[carraraActor.jointData.rotZ] = yJointMap.Weights[vertexNum];
                        }
                    // When getJoints ran out of slots for the Y bulge, nBlZ and pBlZ are -1 and
                    // the Y bulge maps are skipped.
                    if (carraraActor.jointData.nBlZ != -1)
                        if (yJointRightBulge != null) {
                            nums[carraraActor.jointData.nBlZ] = yJointRightBulge.Weights[vertexNum];
                        }
                    if (carraraActor.jointData.pBlZ != -1)
                        if (yJointLeftBulge != null)
                        {
                            nums[carraraActor.jointData.pBlZ] = yJointLeftBulge.Weights[vertexNum];
                        }
                }
                else
                {
                    // The joint's name is looked up in the Carrara sequence, then its Poser actor.
                    // A joint with no Poser actor or no converted actor leaves its array all
                    // zeros.
                    PoserActor otherActor = getActor(carraraJointNameLookup[joint], figure);
                    if (otherActor != null)
                        if (CarraraActors.ContainsKey(otherActor.InternalName))
                        {
                            CarraraActor oActor = CarraraActors[otherActor.InternalName];
                            // The maps read are this actor's own maps, found through its channels
                            // that name the other actor. Only the slot positions come from oActor.
                            PoserChannel xWeights = getOtherXJoint(actor, otherActor.InternalName);
                            if (xWeights != null)
                            {
                                xJointMap = getWeightMap(actor, xWeights.WeightMap);
                                xJointRightBulge = getWeightMap(actor, xWeights.RightBulgeMap);
                                xJointLeftBulge = getWeightMap(actor, xWeights.LeftBulgeMap);
                            }
                            PoserChannel zWeights = getOtherZJoint(actor, otherActor.InternalName);
                            if (zWeights != null)
                            {
                                zJointMap = getWeightMap(actor, zWeights.WeightMap);
                                zJointRightBulge = getWeightMap(actor, zWeights.RightBulgeMap);
                                zJointLeftBulge = getWeightMap(actor, zWeights.LeftBulgeMap);
                            }
                            PoserChannel yWeights = getOtherYJoint(actor, otherActor.InternalName);
                            if (yWeights != null)
                            {
                                yJointMap = getWeightMap(actor, yWeights.WeightMap);
                                yJointRightBulge = getWeightMap(actor, yWeights.RightBulgeMap);
                                yJointLeftBulge = getWeightMap(actor, yWeights.LeftBulgeMap);
                            }
                            PoserChannel sWeights = getOtherScale(actor, otherActor.InternalName);
                            if (sWeights != null)
                            {
                                sJointScale = getWeightMap(actor, sWeights.WeightMap);
                            }

                            if (oActor.jointData.rotX != -1)
                                if (xJointMap != null)
                                {
                                    nums[oActor.jointData.rotX] = xJointMap.Weights[vertexNum];
                                }
                            if (oActor.jointData.nBlX != -1)
                                if (xJointRightBulge != null)
                                {
                                    nums[oActor.jointData.nBlX] = xJointRightBulge.Weights[vertexNum];
                                }
                            if (oActor.jointData.pBlX != -1)
                                if (xJointLeftBulge != null)
                                {
                                    nums[oActor.jointData.pBlX] = xJointLeftBulge.Weights[vertexNum];
                                }
                            if (oActor.jointData.rotY != -1)
                                if (zJointMap != null)
                                {
                                    nums[oActor.jointData.rotY] = zJointMap.Weights[vertexNum];
                                }
                            if (oActor.jointData.nBlY != -1)
                                if (zJointRightBulge != null)
                                {
                                    nums[oActor.jointData.nBlY] = zJointRightBulge.Weights[vertexNum];
                                }
                            if (oActor.jointData.pBlY != -1)
                                if (zJointLeftBulge != null)
                                {
                                    nums[oActor.jointData.pBlY] = zJointLeftBulge.Weights[vertexNum];
                                }
                            if (oActor.jointData.rotZ != -1)
                                if (yJointMap != null)
                                {
                                    nums[oActor.jointData.rotZ] = yJointMap.Weights[vertexNum];
                                }
                            if (oActor.jointData.nBlZ != -1)
                                if (yJointRightBulge != null)
                                {
                                    nums[oActor.jointData.nBlZ] = yJointRightBulge.Weights[vertexNum];
                                }
                            if (oActor.jointData.pBlZ != -1)
                                if (yJointLeftBulge != null)
                                {
                                    nums[oActor.jointData.pBlZ] = yJointLeftBulge.Weights[vertexNum];
                                }
                            if (sJointScale != null)
                            {
                                nums[oActor.jointData.sscl] = sJointScale.Weights[vertexNum];
                            }
                        }
                }
            }
        }
    }
}
