/*
 * Reads a figure description one line at a time and builds actors, each with a name, a parent,
 * weight maps and channels. All parse state lives in static fields, so Start must be called before
 * the first line, and only one parse can run at a time. ProcessLine moves through ParseState
 * according to the token each line holds. It returns a finished actor only when an "actor " line
 * opens the next one during channel parsing. The actor still open when input ends must be fetched
 * with getLastActor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FixPoseChannels
{
    /// <summary>
    /// Each actor passes through these states in turn: actor, name and parent, then any number of
    /// weight maps (name, vertex count, vertices), then channels, each followed by its channel
    /// data.
    /// </summary>
    enum ParseState
    {
        LookForActor,
        LookForActorName,
        LookForParent,
        LookForWeightMap,
        LookForNumVerts,
        LookForVerts,

        LookForChannels,
        LookForChannelData

    }
    class FigureParseMachine
    {

        /// <summary>
        /// These fields are static, so every ProcessLine call shares them until Start runs again.
        /// </summary>
        private static ParseState _currentState;
        /// <summary>
        /// This is null before the first actor line, and after a '}' is found in LookForActorName.
        /// </summary>
        private static PoserActor _currentActor;
        /// <summary>
        /// The channel being filled; it is added to the actor when a calcWeights line is read.
        /// </summary>
        private static PoserChannel _currentChannel;
        /// <summary>
        /// The map being filled; it is added to the actor when the closing '}' of its vertex list
        /// is read.
        /// </summary>
        private static WeightMap _currentMap;
      

        public static void Start()
        {

            _currentState = ParseState.LookForActor;
            _currentActor = null;
            _currentChannel = null;


        }

        /// <summary>
        /// Returns the previous actor when a new actor starts in LookForChannels; in every other
        /// case it returns null.
        /// </summary>
        public static PoserActor ProcessLine(string line)
        {
            PoserActor lastActor = null;

            // Tabs are turned into spaces so that tests such as "name " and "actor " also match
            // tab-separated tokens.
            line = line.Replace('\t', ' ');

            switch (_currentState)
            {

                case ParseState.LookForActor:
                    // Contains matches anywhere in the line, and an actor line holding BODY never
                    // starts an actor. For example, "actor rHand:3" becomes "rHand:3", and then
                    // Remove at index 5 gives "rHand".
                    if (line.Contains("actor ") && !line.Contains("BODY"))
                    {
                        _currentActor = new PoserActor();
                        _currentActor.InternalName = line.Replace("actor ", "").Trim();
                        // strip off the internal :id number of the actor
                        int i = _currentActor.InternalName.IndexOf(":");
                        if (i > -1)
                            _currentActor.InternalName = _currentActor.InternalName.Remove(i);

                        _currentState = ParseState.LookForActorName;
                    }
                    break;

                case ParseState.LookForActorName:
                    // If a '}' comes before any name line, the actor is dropped and the search
                    // starts again for the next actor.
                    if (line.Contains('}'))
                    {
                        _currentActor = null;
                        _currentState = ParseState.LookForActor;

                    }
                    else
                    {
                        if (line.Contains("name "))
                        {
                            // Replace removes every "name " in the line, not only the leading one;
                            // for example, "name Right Hand" gives "Right Hand".
                            _currentActor.DisplayName = line.Replace("name ", "").Trim();
                            _currentState = ParseState.LookForParent;
                        }
                    }

                    break;

                case ParseState.LookForParent:
                    if (line.Contains("parent "))
                    {
                        // The parent keeps only the text before ':', the same way the actor's own
                        // name does.
                        _currentActor.Parent = line.Replace("parent ", "").Trim();
                        // strip off the internal :id number of the actor
                        int i = _currentActor.Parent.IndexOf(":");
                        if (i > -1)
                            _currentActor.Parent = _currentActor.Parent.Remove(i);

                        _currentState = ParseState.LookForWeightMap;
                    }

                    break;

                

                case ParseState.LookForWeightMap:
                    // After the parent, either a weight map or the channels block may come; any
                    // other line leaves the state unchanged.
                    if (line.Contains("weightMap"))
                    {
                        _currentMap = new WeightMap();
                        _currentMap.Name = line.Replace("weightMap", "").Trim();
                        _currentState = ParseState.LookForNumVerts;
                    }
                    else if (line.Contains("channels"))
                    {
                        _currentState = ParseState.LookForChannels;
                    }

                    break;

               

                case ParseState.LookForNumVerts:
                    if (line.Contains("numbVerts"))
                    {
                        // Int32.Parse throws if the rest of the line is not an integer. fillCount
                        // then seeds keys 0 to Count-1 with 0.0, so numbVerts 3 gives keys 0, 1
                        // and 2.
                        _currentMap.Count = Int32.Parse(line.Replace("numbVerts", "").Trim());
                        _currentMap.fillCount();
                        _currentState = ParseState.LookForVerts;
                    }
                    else if (line.Contains("channels"))
                    {
                        _currentState = ParseState.LookForChannels;
                    }
                        break;

               

                case ParseState.LookForVerts:
                    // The vertex number is taken from the first token and the weight from the
                    // last. For "v 1 0.9497", s is "1 0.9497", vertNum is 1 and Weights[1] becomes
                    // 0.9497. If the vertex number does not parse, TryParse leaves vertNum at 0.
                    if (line.Contains("v "))
                    {
                        // v 1 0.9497 
                        // if well formed, the line should look like that
                        // so, we fix the spacing between elements and go for it

                        string s = line.Replace("v ", "").Trim();
                        int index = s.IndexOf(" ");
                        int vertNum = -1;
                        Int32.TryParse(s.Substring(0, index).Trim(), out vertNum);

                        s = s.Substring(s.LastIndexOf(" ")).Trim();
                        double value;
                        if (Double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                        {
                            _currentMap.Weights[vertNum] = value;
                        }
                        else
                        {
                            // A weight that does not parse is stored as 0.0. The dictionary
                            // indexer adds a new key when vertNum is beyond the seeded range.
                            _currentMap.Weights[vertNum] = 0.0;
                        }
                        
                    }

                    else if (line.Contains("}"))
                    {
                        // The map is closed here, and the state returns to LookForWeightMap so
                        // that another map, or the channels block, can follow.
                        _currentActor.Weights.Add(_currentMap);
                        _currentMap = null;
                        _currentState = ParseState.LookForWeightMap;
                    }

                    break;


                // The tests run in order and the first match wins. Each test needs a trailing
                // space, so "jointXScale" does not count as "jointX ".
                case ParseState.LookForChannels:
                    // for each new set of channel data, we encounter a different
                    // channel prefix depending on plugin generated (jcd, jcp, freeform)

                    // jointX (jcdHipsXRotate...), jointXScale, twistX, jointZ, smoothScale, bulging, etc
                    if (line.Contains("jointX "))
                    {
                        _currentChannel = new PoserChannel();
                        _currentChannel.ItemName = "jointX";
                        _currentChannel.InternalName = line.Replace("jointX ", "").Trim();
                        _currentState = ParseState.LookForChannelData;
                    }
                    else if (line.Contains("jointY "))
                    {
                        _currentChannel = new PoserChannel();
                        _currentChannel.ItemName = "jointY";
                        _currentChannel.InternalName = line.Replace("jointY ", "").Trim();
                        _currentState = ParseState.LookForChannelData;
                    }
                    else if (line.Contains("jointZ "))
                    {
                        _currentChannel = new PoserChannel();
                        _currentChannel.ItemName = "jointZ";
                        _currentChannel.InternalName = line.Replace("jointZ ", "").Trim();
                        _currentState = ParseState.LookForChannelData;
                    }
                    else if (line.Contains("twistX "))
                    {
                        _currentChannel = new PoserChannel();
                        _currentChannel.ItemName = "twistX";
                        _currentChannel.InternalName = line.Replace("twistX ", "").Trim();
                        _currentState = ParseState.LookForChannelData;
                    }
                    else if (line.Contains("twistY "))
                    {
                        _currentChannel = new PoserChannel();
                        _currentChannel.ItemName = "twistY";
                        _currentChannel.InternalName = line.Replace("twistY ", "").Trim();
                        _currentState = ParseState.LookForChannelData;
                    }
                    else if (line.Contains("twistZ "))
                    {
                        _currentChannel = new PoserChannel();
                        _currentChannel.ItemName = "twistZ";
                        _currentChannel.InternalName = line.Replace("twistZ ", "").Trim();
                        _currentState = ParseState.LookForChannelData;
                    }
                    else if (line.Contains("curve "))
                    {
                        _currentChannel = new PoserChannel();
                        _currentChannel.ItemName = "curve";
                        _currentChannel.InternalName = line.Replace("curve ", "").Trim();
                        _currentState = ParseState.LookForChannelData;
                    }
                    else if (line.Contains("smoothScaleX "))
                    {
                        // All three smoothScale axes share the ItemName "smoothScale"; only
                        // InternalName keeps them apart.
                        _currentChannel = new PoserChannel();
                        _currentChannel.ItemName = "smoothScale";
                        _currentChannel.InternalName = line.Replace("smoothScaleX ", "").Trim();
                        _currentState = ParseState.LookForChannelData;
                    }
                    else if (line.Contains("smoothScaleY "))
                    {
                        _currentChannel = new PoserChannel();
                        _currentChannel.ItemName = "smoothScale";
                        _currentChannel.InternalName = line.Replace("smoothScaleY ", "").Trim();
                        _currentState = ParseState.LookForChannelData;
                    }
                    else if (line.Contains("smoothScaleZ "))
                    {
                        _currentChannel = new PoserChannel();
                        _currentChannel.ItemName = "smoothScale";
                        _currentChannel.InternalName = line.Replace("smoothScaleZ ", "").Trim();
                        _currentState = ParseState.LookForChannelData;
                    }
                    else if (line.Contains("actor "))
                    {
                        // we're at the end of the channel data, and starting a new actor
                        lastActor = _currentActor;

                        // A new actor line here ends the previous actor, which is handed back to
                        // the caller. Unlike LookForActor, this test does not skip BODY lines.
                        _currentActor = new PoserActor();
                        _currentActor.InternalName = line.Replace("actor ", "").Trim();
                        // strip off the internal :id number of the actor
                        int i = _currentActor.InternalName.IndexOf(":");
                        if(i > -1)
                            _currentActor.InternalName = _currentActor.InternalName.Remove(i);

                        

                        _currentState = ParseState.LookForActorName;
                        // This is the only place ProcessLine returns an actor. Any other path
                        // falls through to the null at the end.
                        return lastActor;
                    }

                    break;


                case ParseState.LookForChannelData:
                    if (line.Contains("name "))
                    {
                        // "mapname " also contains "name ", so it is tested first. Otherwise the
                        // map name would be stored as the display name.
                        if (line.Contains("mapname "))
                        {
                            _currentChannel.WeightMap = line.Replace("mapname ", "").Trim();
                            break;
                        }
                        _currentChannel.DisplayName = line.Replace("name ", "").Trim();
                        break;
                    }
                    else if (line.Contains("otherActor "))
                    {
                        // The first otherActor, with its ":id" removed, becomes OtherActor, and
                        // each later one is added to SecondaryActors. For example, "otherActor
                        // lHand:2" followed by "otherActor lFoot:2" gives OtherActor "lHand" and
                        // SecondaryActors ["lFoot"].
                        string s = line.Replace("otherActor ", "").Trim();
                        // i  for strip off the internal :id number of the actor
                        int i;
                        i = s.IndexOf(":");
                        if (i > -1)
                            s = s.Remove(i);


                        if(_currentChannel.OtherActor == null)
                            _currentChannel.OtherActor = s;
                        else
                            _currentChannel.SecondaryActors.Add(s);

                    }
                    else if (line.Contains("doBulge 1"))
                    {
                        _currentChannel.DoBulge = true;
                    }
                    else if (line.Contains("useBulgeMapLeft 1"))
                    {
                        _currentChannel.DoBulgeLeft = true;
                        // The bulge map name is built from the channel's internal name; an
                        // InternalName of "xt" gives "bulgeLeft_xt".
                        _currentChannel.LeftBulgeMap = "bulgeLeft_" + _currentChannel.InternalName;
                    }
                    else if (line.Contains("useBulgeMapRight 1"))
                    {
                        _currentChannel.DoBulgeRight = true;
                        _currentChannel.RightBulgeMap = "bulgeRight_" + _currentChannel.InternalName;
                    }
                    else if (line.Contains("posBulge"))
                    {
                        double db;
                        string s = line.Trim();
                        // Reads the second space-separated token, with a point as the decimal
                        // separator. Double.Parse throws if the token is missing or not a number.
                        db = Double.Parse(s.Split(' ')[1].Trim(), CultureInfo.InvariantCulture);
                        // Only a value above 0.00001 turns on the left bulge, so "posBulge 0.5"
                        // sets it. Zero, tiny or negative values leave the flags as they were.
                        if (db > 0.00001)
                        {
                            _currentChannel.DoBulgeLeft = true;
                            _currentChannel.LeftBulgeMap = "bulgeLeft_" + _currentChannel.InternalName;
                        }

                    }
                    else if (line.Contains("negBulge"))
                    {
                        double db;
                        string s = line.Trim();
                        // This mirrors posBulge for the right side, reading the second token as a
                        // number in the invariant culture.
                        db = Double.Parse(s.Split(' ')[1].Trim(), CultureInfo.InvariantCulture);
                        if (db > 0.00001)
                        {
                            _currentChannel.DoBulgeRight = true;
                            _currentChannel.RightBulgeMap = "bulgeRight_" + _currentChannel.InternalName;
                        }

                    }

                    else if (line.Contains("calcWeights"))
                    {
                        // calcWeights closes the channel. A channel whose data never reaches this
                        // line is never added to the actor.
                        _currentActor.Channels.Add(_currentChannel);
                        _currentChannel = null;
                        _currentState = ParseState.LookForChannels;
                    }

                    break;

                default: break;
            }

            return null;
        }

        /// <summary>
        /// Returns the actor still being built, which is the last one in the input, since no later
        /// actor line hands it back. It is null if no actor was started, or if a '}' dropped it.
        /// </summary>
        public static PoserActor getLastActor()
        {
            return _currentActor;
        }
    }


    /// <summary>
    /// Holds one named map of per-vertex weights. Count comes from the numbVerts line.
    /// </summary>
    public class WeightMap
    {
        public string Name;
        public int Count;
        public int Math;


        /// <summary>
        /// The keys are vertex numbers and the values are weights; missing or unparsable weights
        /// are stored as 0.0.
        /// </summary>
        public Dictionary<int, double> Weights;


        public WeightMap()
        {
            Weights = new Dictionary<int, double>();
        }

        /// <summary>
        /// Dictionary.Add throws on a key that already exists, so this works only on an empty map.
        /// Count 4 gives keys 0 to 3.
        /// </summary>
        public void fillCount()
        {
            for (int i = 0; i < this.Count; i++)
            {
                this.Weights.Add(i, 0.0);
            }
        }
    }

    /// <summary>
    /// Filled from the lines between a channel's header and its calcWeights line. ItemName is the
    /// header token, and InternalName is the rest of that line.
    /// </summary>
    public class PoserChannel
    {

        public bool DoBulge;
        public bool DoBulgeLeft;
        public bool DoBulgeRight;


        public string ItemName;
        public string InternalName;
        public string DisplayName;
        /// <summary>
        /// This is the map name text from a "mapname " line, not a WeightMap object.
        /// </summary>
        public string WeightMap;
        public string LeftBulgeMap;
        public string RightBulgeMap;
        public string ScaleMap;
        public string OtherActor;
        /// <summary>
        /// The list is created up front, so a second otherActor line can be added without a null
        /// check.
        /// </summary>
        public List<string> SecondaryActors = new List<string>();
    }

    /// <summary>
    /// Both lists are created in the constructor, so the parser can add channels and maps without
    /// checking for null.
    /// </summary>
    public class PoserActor
    {
        public string InternalName;
        public string DisplayName;
        public string Parent;
        public List<PoserChannel> Channels;
        public List<WeightMap> Weights;

        public PoserActor()
        {
            Channels = new List<PoserChannel>();
            Weights = new List<WeightMap>();
        }


    }

    public class PoserFigure
    {
        public List<PoserActor> Actors;

        public PoserFigure()
        {

            Actors = new List<PoserActor>();
        }
    }

    /// <summary>
    /// Holds one channel each for jointX, jointY, jointZ and smooth scale, plus a list for each
    /// kind. The lists start empty in the constructor, so callers can call Add on them at once.
    /// </summary>
    public class JointList
    {
        public PoserChannel jointX;
        public PoserChannel jointY;
        public PoserChannel jointZ;
        public PoserChannel sscale;

        public List<PoserChannel> otherJointX;
        public List<PoserChannel> otherJointY;
        public List<PoserChannel> otherJointZ;
        public List<PoserChannel> otherSScale;

        public JointList() 
        {
            otherJointX = new List<PoserChannel>();
            otherJointY = new List<PoserChannel>();
            otherJointZ = new List<PoserChannel>();
            otherSScale = new List<PoserChannel>();
        }
    }
}
