using System;
using System.Windows.Forms;
using System.IO;

namespace FixPoseChannels
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
            }

        private void SelectFigure_Click(object sender, EventArgs e)
        {
            OpenFileDialog d = new OpenFileDialog();

            if(d.ShowDialog() == DialogResult.OK)
            {
                Figure.Text = d.FileName;
                }
            
            }

        private void SelectPose_Click(object sender, EventArgs e)
        {
            OpenFileDialog d = new OpenFileDialog();

            if(d.ShowDialog() == DialogResult.OK)
            {
                Pose.Text = d.FileName;
                }
            
            }

        private void Go_Click(object sender, EventArgs e)
        {
            // The labels hold "cr2" and "pz2" until both files are picked.
            if(!File.Exists(Figure.Text) || !File.Exists(Pose.Text))
            {
                MessageBox.Show("Select a figure and a pose first.", "Channel Name Repair");
                return;
                }

            // Create the figure.

            PoserFigure f = new PoserFigure();

            using (StreamReader sr = File.OpenText(Figure.Text))
            {
                // Process line by line.

                FigureParseMachine.Start();

                String l;
            
                while((l = sr.ReadLine()) != null)
                {
                    Status.Text = "Reading CR2 File.";
                    // Work runs on the UI thread, so DoEvents is needed for the status label to
                    // repaint.
                    Application.DoEvents();

                    // Is this a readScript right here?

                    if(l.Contains("readScript"))
                    {
                        // Yes... extract file, and load it.

                        String s = l.Replace("readScript ", "").Replace("\"", "").Trim();

                        // Load it line by line.

                        Status.Text = "ReadScript '" + s + "'";
                        Application.DoEvents();

                        // Lines from included scripts go to the same parse machine, so actors they
                        // define join the figure.
                        ReadScriptResolver r = new ReadScriptResolver(runtimeFolder.Text, s);

                        String n;

                        while((n = r.readLine()) != null)
                        {
                            PoserActor a = FigureParseMachine.ProcessLine(n);

                            if(a != null)
                                f.Actors.Add(a);
                        }

                        }
                    else
                    // Process this line.

                    {   
                        PoserActor a = FigureParseMachine.ProcessLine(l);

                        if(a != null)
                            f.Actors.Add(a);
                    }

                    }
                }
        
            // Did we have an active actor at the end of this, add it.

            PoserActor lastActor = FigureParseMachine.getLastActor();
            if(lastActor != null)
            {
                f.Actors.Add(lastActor);
                }

            // Process each pose line.

            using (StreamReader sr = File.OpenText(Pose.Text))
            {
                // Start the machine for obtaining models and then good channel names.

                PoseParseMachine.StartForName();

                Status.Text = "Reading PZ2 file and modifying channel names.";
                Application.DoEvents();

                String l;

                while((l = sr.ReadLine()) != null)
                {
                    // This first pass only gathers names. The figure's display names must be
                    // updated before the second pass, because LookForAlternate depends on them.
                    PoseFix pf = PoseParseMachine.ProcessLineForName(l);

                    if(pf != null && !String.IsNullOrEmpty(pf.Name))
                    {
                        f.UpdateDisplayName(pf);
                        }

                    }
                }

            // Now process it again.

            using (StreamReader sr = File.OpenText(Pose.Text))
            using (StreamWriter sw = File.CreateText(Pose.Text + ".fix"))
            {
                Status.Text = "Resolving ERC link names and creating new PZ2 file.";
                Application.DoEvents();

                // Resets the machine so the rewrite pass starts from the top of the pose file with
                // no state from the naming pass.
                PoseParseMachine.Start();

                String l;

                while((l = sr.ReadLine()) != null)
                {
                    PoseFix pf = PoseParseMachine.ProcessLine(l);

                    // Do fix up if needed.

                    if(pf != null)
                    {
                        string s = f.LookForAlternate(pf);

                        if(s != null)
                        {
                            // Replace changes every occurrence of the channel text in the line,
                            // not only the channel token.
                            l = l.Replace(pf.Channel, s);
                            }
                        }

                    // Every line is written, changed or not, so the new file keeps the original
                    // line order.
                    sw.WriteLine(l);
                    }
                }

            // Rename files.

            Status.Text = "Backing up old pose file";
            Application.DoEvents();

            // The original is moved aside before the fixed file takes its name. File.Move throws
            // if the destination exists, so a .old left from an earlier run stops here: the .fix
            // is dropped and the pose stays untouched.
            try
            {
                File.Move(Pose.Text, Pose.Text + ".old");
                }
            catch(IOException ex)
            {
                File.Delete(Pose.Text + ".fix");
                MessageBox.Show("The pose was left as it is: " + ex.Message, "Channel Name Repair");
                Status.Text = "Ready...";
                return;
                }
            File.Move(Pose.Text + ".fix", Pose.Text);

            MessageBox.Show("All done!", "Channel Name Repair");

            Status.Text = "Ready...";
            Application.DoEvents();
            }
        }
    }
