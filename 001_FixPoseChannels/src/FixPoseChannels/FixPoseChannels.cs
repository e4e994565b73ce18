using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace FixPoseChannels
{
    //Notes from parser:
    // 1.) Loop through the JLst name containing joint names, and make a dictionary: index, name, where index is what join refers to,
    // basically join specifies the index of the bone affecting the given vertex
    //

    public class CarraraJointData
    {
        public int wcnt;
        public int rotX;
        public int rotY;
        public int rotZ;
        public int sscl;
        public int curv;
        public int bulg;
        public int nBlX; //neg angle limit X rotation
        public int nBlY; //neg angle limit Y rotation
        public int nBlZ; //neg angle limit Z rotation
        public int pBlX; //pos angle limit X
        public int pBlY; //pos angle limit Y
        public int pBlZ; //pos angle limit Z
    }

    public class CarraraVertex
    {
        public int MathX;
        public int MathY;
        public int MathZ;
        public int prmJ;
        public List<int> join; //joint number referenced in weight map
        /// <summary>
        /// Each entry holds chan (8) values read from one block of the weig line.
        /// </summary>
        public List<double[]> weig; //1-7 are rotation maps (which basically smooth the transition from joint to joint), the 0 index is the weight map for the corresponding joint

        //an index of -1 on the join leaves the vertex unweighted

        public const int chan = 8; //same as is used for skin weights in CWMs - weights and hotspots

        public CarraraVertex()
        {
            join = new List<int>();
            weig = new List<double[]>();
        }
    }

    public class CarraraActor
    {
        //class for a given limb actor
        public string displayName;
        public string name;
        public int vcnt; //number of vertices
        public int parent; //parent joint

        public CarraraJointData jointData;
        public List<CarraraVertex> vlist; //vertices, weight data

        public CarraraActor()
        {
            // -1 is the value for no parent, since joint indexes read from CWM joint lists start
            // at 1.
            parent = -1;
            jointData = new CarraraJointData();
            vlist = new List<CarraraVertex>();
        }

        /// <summary>
        /// Vertices are appended to any already in this.vlist, so calling this twice duplicates
        /// them. name, vcnt, parent and jointData are not copied.
        /// </summary>
        public void cloneList(CarraraActor actor)
        {
            //clone list with data for easy searching with models

            foreach (CarraraVertex v in actor.vlist)
            {
                CarraraVertex v2 = new CarraraVertex(); //clone the vertex

                v2.MathX = v.MathX;
                v2.MathY = v.MathY;
                v2.MathZ = v.MathZ;
                v2.prmJ = v.prmJ;

                v2.join.AddRange(v.join);
                // Only the array references are copied. The clone shares each double[] with the
                // source, so changing a weight value through one shows in the other.
                v2.weig.AddRange(v.weig);

                //add the vertex to the vertexList
                this.vlist.Add(v2);
            }
        }
    }

    #region"Parse Machine"
    internal class CarraraParseMachine
    {
        /// <summary>
        /// All parser state is static, so only one file can be parsed at a time. StartFigureFinder
        /// or StartCwmReader must be called before the first ProcessLine, which otherwise starts in
        /// the enum's default state.
        /// </summary>
        static CarraraParseState _currentState;
        static CarraraActor _actor;
        static CarraraVertex _vertex;

        //Answers which joint the vertices are bound to

        //The indexes are stored in the Join list

        //Note: make sure that nami is inside Acto, which is called inside bind (inside Actr)
        public static Dictionary<int, string> _jointSequence; //index of vertex as listed in file or as is referenced by joint, and name
        public static Dictionary<string, int> _cwmJointSequence; //Sorts the joints from the CWM (when available)

        public static int _lastJointIndex;
        public static string _lastJoint;

        public static void StartFigureFinder()
        {
            //start the parse machine
            _currentState = CarraraParseState.LookFor_Acto;
            _actor = null; //no actor yet
            _vertex = null;

            // _lastJointIndex is not reset here and keeps its value from any earlier run until the
            // next join line is read.
            _jointSequence = new Dictionary<int,string>();
            _lastJoint = "";
        }

        public static void StartCwmReader()
        {
            _currentState = CarraraParseState.LookForJList;
            _actor = null;
            _vertex = null;
            // _jointSequence is left as it is here, so results from an earlier figure-finder run
            // stay available while a CWM is read.
            _cwmJointSequence = new Dictionary<string, int>();
        }

        public static CarraraActor ProcessLine(string line)
        {
            //tabs are escaped with \t, and are being interpreted as literal tabs
            line = line.Replace('\t' , ' ');
            //whitespace is not ignored in this function

            switch (_currentState)
            {
                // Each state checks only for its own keyword and ignores every other line. The
                // keywords must therefore appear in exactly this order, and a missing one stalls
                // the machine in that state.
                case CarraraParseState.LookFor_Acto:

                    if (line.Contains("Acto"))
                    {
                        _currentState = CarraraParseState.LookFor_nami;
                        //Carry on to the next state
                    }

                    break;

                case CarraraParseState.LookFor_nami:

                    if (line.Contains("nami"))
                    {
                        string n = line.Replace("nami", "").Trim().Replace("\"", "").Trim();
                        // Only the text before the first colon is kept as the joint name, so
                        // "lHand:1" is stored as "lHand".
                        _lastJoint = n.Split(':')[0].Trim();
                        _currentState = CarraraParseState.LookFor_join2;
                    }

                    break; //end of nami

                case CarraraParseState.LookFor_join2:

                    if (line.Contains("join"))
                    {
                        // int.Parse throws if anything other than an integer is left after
                        // removing "join". Adding an index that is already in the dictionary
                        // throws an ArgumentException, so each index may appear only once per
                        // file.
                        _lastJointIndex = int.Parse(line.Replace("join", "").Trim()); //parse the join value
                        _jointSequence.Add(_lastJointIndex, _lastJoint); //add to dictionary

                        // After each nami and join pair the machine goes back to looking for nami,
                        // so one Acto line is followed by any number of name and index pairs.
                        _currentState = CarraraParseState.LookFor_nami;
                    }
                    break;

                case CarraraParseState.LookForJList:

                    //For CWM parsing
                    if (line.Contains("JLst"))
                    {
                        // The first comma-separated item is skipped, and the remaining names are
                        // numbered from 1. For example, JLst "3,hip,chest,neck" gives hip=1,
                        // chest=2, neck=3. A repeated name throws an ArgumentException.
                        string[] strjlist = line.Replace("JLst", "").Replace("\"", "").Trim().Split(',');

                        int c = 1;
                        bool first = true;
                        foreach (string s in strjlist)
                        {
                            if (first) { first = false; continue; }
                            _cwmJointSequence.Add(s.Trim(), c);
                            c++;
                        }
                        _currentState = CarraraParseState.LookForActr;
                    }

                    break; //exit Cwm Parse machine

                case CarraraParseState.LookForActr:
                    if (line.Contains("Actr"))
                    {
                        _actor = new CarraraActor();
                        _currentState = CarraraParseState.LookForActorName;
                    }
                    break; //found the first actor

                case CarraraParseState.LookForActorName:
                    // Contains matches the keyword anywhere in the line. The first line containing
                    // "name" after Actr is taken, and its quotes are removed.
                    if (line.Contains("name"))
                    {
                        _actor.name = line.Replace("name", "").Replace("\"", "").Trim();
                        _currentState = CarraraParseState.LookForActorVcnt;
                    }
                    break; //case actor name

                case CarraraParseState.LookForActorVcnt:
                    if (line.Contains("vcnt"))
                    {
                        // vcnt is stored only. The number of SkiD blocks actually added to vlist
                        // is not checked against it.
                        _actor.vcnt = int.Parse(line.Replace("vcnt", "").Trim());
                        _currentState = CarraraParseState.LookForJDta; //joint data
                    }
                    break; //case actor vertex count

                case CarraraParseState.LookForJDta:
                    if (line.Contains("jDta"))
                    {
                        _currentState = CarraraParseState.LookFor_wcnt;
                    }
                    break;

                case CarraraParseState.LookFor_wcnt:
                    if (line.Contains("wcnt"))
                    {
                        _actor.jointData.wcnt = int.Parse(line.Replace("wcnt", "").Trim());
                        _currentState = CarraraParseState.LookFor_rotX; // get next joint value in line (rotX)
                    }
                    break;

                case CarraraParseState.LookFor_rotX:
                    if (line.Contains("rotX"))
                    {
                        _actor.jointData.rotX = int.Parse(line.Replace("rotX", "").Trim());
                        _currentState = CarraraParseState.LookFor_rotY; // pull rotY value
                    }
                    break;

                case CarraraParseState.LookFor_rotY:
                    if (line.Contains("rotY"))
                    {
                        _actor.jointData.rotY = int.Parse(line.Replace("rotY", "").Trim());
                        _currentState = CarraraParseState.LookFor_rotZ; // rotZ
                    }
                    break;

                case CarraraParseState.LookFor_rotZ:
                    if (line.Contains("rotZ"))
                    {
                        _actor.jointData.rotZ = int.Parse(line.Replace("rotZ", "").Trim());
                        _currentState = CarraraParseState.LookFor_sscl; //sscl
                    }
                    break;

                case CarraraParseState.LookFor_sscl:
                    if (line.Contains("sscl"))
                    {
                        _actor.jointData.sscl = int.Parse(line.Replace("sscl", "").Trim());
                        _currentState = CarraraParseState.LookFor_curv; //curv
                    }
                    break;

                case CarraraParseState.LookFor_curv:
                    if (line.Contains("curv"))
                    {
                        _actor.jointData.curv = int.Parse(line.Replace("curv", "").Trim());
                        _currentState = CarraraParseState.LookFor_bulg; //bulg
                    }
                    break;

                case CarraraParseState.LookFor_bulg:
                    if (line.Contains("bulg"))
                    {
                        _actor.jointData.bulg = int.Parse(line.Replace("bulg", "").Trim());
                        _currentState = CarraraParseState.LookFor_nBlX; //nblx
                    }
                    break;

                case CarraraParseState.LookFor_nBlX:
                    if (line.Contains("nBlX"))
                    {
                        _actor.jointData.nBlX = int.Parse(line.Replace("nBlX", "").Trim());
                        _currentState = CarraraParseState.LookFor_nBlY; //nbly
                    }
                    break;

                case CarraraParseState.LookFor_nBlY:
                    if (line.Contains("nBlY"))
                    {
                        _actor.jointData.nBlY = int.Parse(line.Replace("nBlY", "").Trim());
                        _currentState = CarraraParseState.LookFor_nBlZ; //nblz
                    }
                    break;

                case CarraraParseState.LookFor_nBlZ:
                    if (line.Contains("nBlZ"))
                    {
                        _actor.jointData.nBlZ = int.Parse(line.Replace("nBlZ", "").Trim());
                        _currentState = CarraraParseState.LookFor_pBlX; //pblx
                    }
                    break;

                case CarraraParseState.LookFor_pBlX:
                    if (line.Contains("pBlX"))
                    {
                        _actor.jointData.pBlX = int.Parse(line.Replace("pBlX", "").Trim());
                        _currentState = CarraraParseState.LookFor_pBlY; //pbly
                    }
                    break;

                case CarraraParseState.LookFor_pBlY:
                    if (line.Contains("pBlY"))
                    {
                        _actor.jointData.pBlY = int.Parse(line.Replace("pBlY", "").Trim());
                        _currentState = CarraraParseState.LookFor_pBlZ; //pblz
                    }
                    break;

                case CarraraParseState.LookFor_pBlZ:
                    if (line.Contains("pBlZ"))
                    {
                        _actor.jointData.pBlZ = int.Parse(line.Replace("pBlZ", "").Trim());
                        _currentState = CarraraParseState.LookForSkiD; //vertex list from here on out
                    }
                    break;

                case CarraraParseState.LookForSkiD:

                    if (line.Contains("SkiD"))
                    {
                        // The vertex is added to the list before its fields are read, so a vertex
                        // whose prmJ, join or weig lines never appear stays in the list with
                        // defaults.
                        _vertex = new CarraraVertex();
                        _actor.vlist.Add(_vertex);

                        //next item is prmJ
                        _currentState = CarraraParseState.LookFor_prmj; //get prmJ
                    }
                    else if (line.Contains("Actr"))
                    {
                        //hand back the finished actor and start the next one
                        CarraraActor lastActor = _actor;

                        _actor = new CarraraActor();
                        _currentState = CarraraParseState.LookForActorName;

                        return lastActor;
                    }
                    break;

                case CarraraParseState.LookFor_prmj:

                    if (line.Contains("prmJ"))
                    {
                        _vertex.prmJ = int.Parse(line.Replace("prmJ", "").Trim());
                        _currentState = CarraraParseState.LookFor_join; //join line splitting
                    }
                    break;

                case CarraraParseState.LookFor_join:

                    if (line.Contains("join"))
                    {
                        string[] numbx = line.Replace("join", "").Trim().Split(',');
                        // The loop starts at 1, so the first value after "join" is skipped and
                        // only the values after it are kept as joint indexes.
                        for (int i = 1; i < numbx.Length; i++)
                        {
                            _vertex.join.Add(int.Parse(numbx[i].Trim()));
                        }
                        _currentState = CarraraParseState.LookFor_weig;
                    }
                    break;

                case CarraraParseState.LookFor_weig:

                    if (line.Contains("weig"))
                    {
                        string[] numbx = line.Replace("weig", "").Trim().Split(',');

                        //read as doubles
                        for (int i = 1; i < numbx.Length; i = i + CarraraVertex.chan)
                        {
                            double[] weig = new double[CarraraVertex.chan];
                            for (int j = 0; j < CarraraVertex.chan; j++)
                            {
                                weig[j] = double.Parse(numbx[i + j].Trim(), CultureInfo.InvariantCulture);
                            }
                            _vertex.weig.Add(weig);
                        }

                        //keep mashing the same button until SkiD isn't listed...
                        _currentState = CarraraParseState.LookForSkiD;
                    }
                    break;
            }

            //return a null actor until the last one has been parsed
            return null;
        }

        /// <summary>
        /// The final actor in a file is never returned by ProcessLine, because no further Actr
        /// follows it. Call this after the last line to collect it. In figure-finder mode no actor
        /// is ever created, so this returns null there.
        /// </summary>
        public static CarraraActor getLastActor()
        {
            return _actor;
        }
    }
#endregion
}
