/*
 * Parses line-oriented figure and pose text into actors, channels and channel references, then
 * uses those to resolve and rename channel references. FigureParseMachine turns a stream of lines
 * into PoserActor objects with their PoserItem channels, and a caller gathers them into a
 * PoserFigure. PoseParseMachine pulls PoseFix records from lines, either from the three lines
 * after a valueOp link or from an actor's channel and name lines. PoserFigure then matches each
 * PoseFix against the actors, either to find a replacement internal channel name or to copy a new
 * display name onto a channel. ReadScriptResolver supplies the lines, splicing in the contents of
 * every file referenced by a readScript line. Both parse machines keep their state in static
 * fields, so Start or StartForName must run before the first line, and only one parse of each kind
 * can run at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FixPoseChannels
{
    /// <summary>
    /// One channel of an actor: ItemName is the keyword that introduced it (such as rotateX),
    /// InternalName is the rest of that line, and DisplayName is the value of the name line that
    /// follows.
    /// </summary>
    class PoserItem
    {
        public string ItemName;
        public string InternalName;
        public string DisplayName;
    }

    /// <summary>
    /// An actor block: InternalName is the text after "actor " cut at the first colon, DisplayName
    /// comes from the first name line after it, and Channels keeps the named channels in file
    /// order.
    /// </summary>
    class PoserActor
    {
        public string InternalName;
        public string DisplayName;
        public List<PoserItem> Channels;

        public PoserActor()
        {
            Channels = new List<PoserItem>();
        }
    }

    class PoserFigure
    {
        public List<PoserActor> Actors;

        public PoserFigure()
        {
            Actors = new List<PoserActor>();
        }

        /// <summary>
        /// Looks only at actors whose InternalName equals fix.Actor and walks their channels in
        /// order, and the first channel matching fix.Channel decides the result. A match on
        /// InternalName returns null because the reference already resolves. A match on DisplayName
        /// or ItemName returns that channel's InternalName. For example, a fix naming rotateX on an
        /// actor whose channel line was "rotateX xRotate" yields "xRotate". If no actor or channel
        /// matches, the result is null.
        /// </summary>
        public string LookForAlternate(PoseFix fix)
        {
            foreach (PoserActor poserActor in this.Actors)
            {
                if (poserActor.InternalName == fix.Actor)
                    foreach (PoserItem poserItem in poserActor.Channels)
                    {
                        if (poserItem.InternalName == fix.Channel)
                            return null;
                        if (poserItem.DisplayName == fix.Channel)
                            return poserItem.InternalName;
                        if (poserItem.ItemName == fix.Channel)
                            return poserItem.InternalName;
                    }
            }
            return null;
        }

        /// <summary>
        /// Sets DisplayName to fix.Name on every channel whose InternalName equals fix.Channel,
        /// across every actor named fix.Actor, and keeps going after the first match. The return
        /// value is always null.
        /// </summary>
        public string UpdateDisplayName(PoseFix fix)
        {
            foreach (PoserActor poserActor in this.Actors)
            {
                if (poserActor.InternalName == fix.Actor)
                    foreach (PoserItem poserItem in poserActor.Channels)
                    {
                        if (poserItem.InternalName == fix.Channel)
                        {
                            poserItem.DisplayName = fix.Name;
                        }
                    }
            }
            return null;
        }
    }

    /// <summary>
    /// One channel reference. From a link it holds Figure, Actor and Channel; from an actor's
    /// channel and name lines it holds Actor, Channel and Name.
    /// </summary>
    class PoseFix
    {
        public string Figure;

        public string Actor;

        public string Channel;

        public string Name;
    }

    /// <summary>
    /// States shared by both machines: FigureParseMachine uses the actor and channel states,
    /// PoseParseMachine.ProcessLine uses the link states, and ProcessLineForName uses a subset of
    /// the actor states.
    /// </summary>
    enum ParseState
    {
        LookForActor,
        LookForActorName,
        LookForChannels,
        LookForChannelName,
        LookForChannelEnd,
        LookForLink,
        GetFigure,
        GetActor,
        GetChannel
    }

    class FigureParseMachine
    {
        private static ParseState _currentState;

        private static PoserActor _currentActor;
        private static PoserItem _currentChannel;

        public static void Start()
        {
            _currentState = ParseState.LookForActor;
            _currentActor = null;
            _currentChannel = null;
        }

        /// <summary>
        /// Takes one line and returns an actor only once it is complete, which happens when the
        /// next actor line appears during the channel search; otherwise it returns null. Keyword
        /// tests use Contains, so a keyword matches anywhere in the line.
        /// </summary>
        public static PoserActor ProcessLine(string line)
        {
            switch (_currentState)
            {
                case ParseState.LookForActor:
                    if (line.Contains("actor "))
                    {
                        _currentActor = new PoserActor();
                        // Everything from the first colon on is dropped, so "lHand:1" becomes
                        // "lHand".
                        _currentActor.InternalName = line.Replace("actor ", "").Trim();
                        var separatorIndex = _currentActor.InternalName.IndexOf(':');
                        if (separatorIndex > -1)
                            _currentActor.InternalName = _currentActor.InternalName.Remove(separatorIndex);
                        _currentState = ParseState.LookForActorName;
                    }
                    break;

                case ParseState.LookForActorName:
                    // A closing brace before any name line drops this actor, so it is never
                    // returned and the search for an actor starts over.
                    if (line.Contains('}'))
                    {
                        _currentActor = null;
                        _currentState = ParseState.LookForActor;
                        break;
                    }
                    if (line.Contains("name "))
                    {
                        _currentActor.DisplayName = line.Replace("name ", "").Trim();
                        _currentState = ParseState.LookForChannels;
                    }
                    break;

                case ParseState.LookForChannels:
                    // The tests run in order and the first hit wins. Because each keyword ends in
                    // a space, "scale " does not match a "scaleX " line, so each scale keyword
                    // reaches its own branch. A line holding both a channel keyword and "actor "
                    // is treated as a channel.
                    if (line.Contains("targetGeom "))
                    {
                        _currentChannel = new PoserItem();
                        _currentChannel.ItemName = "targetGeom";
                        _currentChannel.InternalName = line.Replace("targetGeom ", "").Trim();
                        _currentState = ParseState.LookForChannelName;
                    }
                    else if (line.Contains("valueParm "))
                    {
                        _currentChannel = new PoserItem();
                        _currentChannel.ItemName = "valueParm";
                        _currentChannel.InternalName = line.Replace("valueParm ", "").Trim();
                        _currentState = ParseState.LookForChannelName;
                    }
                    else if (line.Contains("rotateX "))
                    {
                        _currentChannel = new PoserItem();
                        _currentChannel.ItemName = "rotateX";
                        _currentChannel.InternalName = line.Replace("rotateX ", "").Trim();
                        _currentState = ParseState.LookForChannelName;
                    }
                    else if (line.Contains("rotateY "))
                    {
                        _currentChannel = new PoserItem();
                        _currentChannel.ItemName = "rotateY";
                        _currentChannel.InternalName = line.Replace("rotateY ", "").Trim();
                        _currentState = ParseState.LookForChannelName;
                    }
                    else if (line.Contains("rotateZ "))
                    {
                        _currentChannel = new PoserItem();
                        _currentChannel.ItemName = "rotateZ";
                        _currentChannel.InternalName = line.Replace("rotateZ ", "").Trim();
                        _currentState = ParseState.LookForChannelName;
                    }
                    else if (line.Contains("translateX "))
                    {
                        _currentChannel = new PoserItem();
                        _currentChannel.ItemName = "translateX";
                        _currentChannel.InternalName = line.Replace("translateX ", "").Trim();
                        _currentState = ParseState.LookForChannelName;
                    }
                    else if (line.Contains("translateY "))
                    {
                        _currentChannel = new PoserItem();
                        _currentChannel.ItemName = "translateY";
                        _currentChannel.InternalName = line.Replace("translateY ", "").Trim();
                        _currentState = ParseState.LookForChannelName;
                    }
                    else if (line.Contains("translateZ "))
                    {
                        _currentChannel = new PoserItem();
                        _currentChannel.ItemName = "translateZ";
                        _currentChannel.InternalName = line.Replace("translateZ ", "").Trim();
                        _currentState = ParseState.LookForChannelName;
                    }
                    else if (line.Contains("scale "))
                    {
                        _currentChannel = new PoserItem();
                        _currentChannel.ItemName = "scale";
                        _currentChannel.InternalName = line.Replace("scale ", "").Trim();
                        _currentState = ParseState.LookForChannelName;
                    }
                    else if (line.Contains("scaleX "))
                    {
                        _currentChannel = new PoserItem();
                        _currentChannel.ItemName = "scaleX";
                        _currentChannel.InternalName = line.Replace("scaleX ", "").Trim();
                        _currentState = ParseState.LookForChannelName;
                    }
                    else if (line.Contains("scaleY "))
                    {
                        _currentChannel = new PoserItem();
                        _currentChannel.ItemName = "scaleY";
                        _currentChannel.InternalName = line.Replace("scaleY ", "").Trim();
                        _currentState = ParseState.LookForChannelName;
                    }
                    else if (line.Contains("scaleZ "))
                    {
                        _currentChannel = new PoserItem();
                        _currentChannel.ItemName = "scaleZ";
                        _currentChannel.InternalName = line.Replace("scaleZ ", "").Trim();
                        _currentState = ParseState.LookForChannelName;
                    }
                    else if (line.Contains("actor "))
                    {
                        // The finished actor is returned while its successor becomes current. The
                        // last actor of a file is never returned this way and has to be fetched
                        // with getLastActor.
                        var finishedActor = _currentActor;
                        _currentActor = new PoserActor();
                        _currentActor.InternalName = line.Replace("actor ", "").Trim();
                        var separatorIndex = _currentActor.InternalName.IndexOf(':');
                        if (separatorIndex > -1)
                            _currentActor.InternalName = _currentActor.InternalName.Remove(separatorIndex);
                        _currentState = ParseState.LookForActorName;
                        return finishedActor;
                    }
                    break;

                case ParseState.LookForChannelName:
                    // Until a line containing "name " arrives, every other line is ignored,
                    // including further channel or actor lines. The channel joins its actor only
                    // at that point.
                    if (line.Contains("name "))
                    {
                        _currentChannel.DisplayName = line.Replace("name ", "").Trim();
                        _currentActor.Channels.Add(_currentChannel);
                        _currentChannel = null;
                        _currentState = ParseState.LookForChannels;
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Returns the actor still being built. After the last line this is the file's final actor,
        /// or null if a closing brace dropped it or no actor line occurred.
        /// </summary>
        public static PoserActor getLastActor()
        {
            return _currentActor;
        }
    }


    /// <summary>
    /// Static state as in FigureParseMachine. Start must precede ProcessLine and StartForName must
    /// precede ProcessLineForName, because each sets the initial state its method expects.
    /// </summary>
    class PoseParseMachine
    {
        private static ParseState _currentState;
        private static PoseFix _currentFix;

        public static void Start()
        {
            _currentState = ParseState.LookForLink;
            _currentFix = null;
        }
        public static void StartForName()
        {
            _currentState = ParseState.LookForActor;
            _currentFix = null;
        }

        /// <summary>
        /// Yields a PoseFix for each targetGeom or valueParm channel that is followed by a name
        /// line. The same PoseFix instance is returned for every channel, and later lines overwrite
        /// its fields, so the values must be read before the next call.
        /// </summary>
        public static PoseFix ProcessLineForName(string line)
        {
            switch (_currentState)
            {
                case ParseState.LookForActor:
                    if (line.Contains("actor "))
                    {
                        _currentFix = new PoseFix();
                        _currentFix.Actor = line.Replace("actor ", "").Trim();
                        
                        var separatorIndex = _currentFix.Actor.IndexOf(':');
                        if (separatorIndex > -1)
                            _currentFix.Actor = _currentFix.Actor.Remove(separatorIndex);
                        
                        _currentState = ParseState.LookForChannels;
                    }
                    break;

                case ParseState.LookForChannels:
                    if (line.Contains("targetGeom "))
                    {
                        _currentFix.Channel = line.Replace("targetGeom ", "").Trim();
                        _currentState = ParseState.LookForChannelName;
                    }
                    else if (line.Contains("valueParm "))
                    {
                        _currentFix.Channel = line.Replace("valueParm ", "").Trim();
                        _currentState = ParseState.LookForChannelName;
                    }
                    else if (line.Contains("actor "))
                    {
                        // A later actor line only replaces Actor on the existing PoseFix; it does
                        // not create a new object.
                        _currentFix.Actor = line.Replace("actor ", "").Trim();
                        
                        var separatorIndex = _currentFix.Actor.IndexOf(':');
                        if (separatorIndex > -1)
                            _currentFix.Actor = _currentFix.Actor.Remove(separatorIndex);

                        _currentState = ParseState.LookForChannels;
                    }
                    break;

                case ParseState.LookForChannelName:
                    // Other lines are ignored until the name arrives; the filled PoseFix is then
                    // returned and the channel search resumes.
                    if (line.Contains("name "))
                    {
                        _currentFix.Name = line.Replace("name ", "").Trim();
                        _currentState = ParseState.LookForChannels;
                        return _currentFix;
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Recognises a link line by any of the six valueOp keywords, then takes the next three
        /// lines, whatever they contain, as figure, actor and channel, and returns the PoseFix
        /// after the third. For example, "valueOpPlus", "Figure 1", "hip:1", "xRotate" give Figure
        /// "Figure 1", Actor "hip" and Channel "xRotate".
        /// </summary>
        public static PoseFix ProcessLine(string line)
        {
            switch (_currentState)
            {
                case ParseState.LookForLink:
                    if (line.Contains("valueOpPlus") ||
                        line.Contains("valueOpMinus") ||
                        line.Contains("valueOpTimes") ||
                        line.Contains("valueOpDivideBy") ||
                        line.Contains("valueOpDivideInto") ||
                        line.Contains("valueOpDeltaAdd"))
                    {
                        // A new PoseFix is created for each link, so each returned object stays
                        // independent of later links.
                        _currentFix = new PoseFix();
                        _currentState = ParseState.GetFigure;
                    }
                    break;

                case ParseState.GetFigure:
                    _currentFix.Figure = line.Trim();
                    _currentState = ParseState.GetActor;
                    break;

                case ParseState.GetActor:
                    // Here the whole line is the actor reference, so it is cut at the colon before
                    // trimming.
                    var separatorIndex = line.IndexOf(':');
                    if (separatorIndex > -1)
                        _currentFix.Actor = line.Remove(separatorIndex).Trim();
                    else
                        _currentFix.Actor = line.Trim();
                    _currentState = ParseState.GetChannel;
                    break;

                case ParseState.GetChannel:
                    _currentFix.Channel = line.Trim();
                    _currentState = ParseState.LookForLink;
                    return _currentFix;
            }
            return null;
        }
    }

    /// <summary>
    /// Reads a file line by line and replaces each readScript line with the lines of the referenced
    /// file, recursively, so callers see one flattened stream.
    /// </summary>
    class ReadScriptResolver
    {
        private string _runtimePath;
        private string _text;
        private StringReader _reader;
        private ReadScriptResolver _subResolver;

        public ReadScriptResolver(string RuntimePath, string FileName)
        {
            _runtimePath = RuntimePath;
            
            // The first character is dropped and colons become backslashes before the name is
            // joined to RuntimePath. For example, ":Runtime:libraries:a.txt" with path "C:\P"
            // becomes "C:\P\Runtime\libraries\a.txt". The whole file is read at once.
            FileName = FileName.Remove(0, 1);
            FileName = Path.Combine(RuntimePath, FileName.Replace(':', '\\'));
            _text = File.ReadAllText(FileName);
            _reader = new StringReader(_text);
        }

        public string readLine()
        {
            // A nested resolver is drained first, and this file resumes only once the nested
            // resolver returns null.
            if (_subResolver !=  null)
            {
                var readString = _subResolver.readLine();
                if (readString != null) return readString;
                _subResolver = null;
            }
            var line = _reader.ReadLine();
            if (line != null)
            {
                // When the included file yields a line, the readScript line itself is never
                // returned. If the included file has no lines, the readScript line is passed
                // through unchanged.
                if (line.Contains("readScript"))
                {
                    _subResolver = new ReadScriptResolver(_runtimePath, line.Replace("readScript ", "").Replace("\"", "").Trim());
                    var readString = _subResolver.readLine();
                    if (readString != null) return readString;
                    _subResolver = null;
                }
                return line;
            }
            // Returns null at the end of this file, which also tells an enclosing resolver to
            // resume its own file.
            return null;
        }
    }
}
