/*
 * Models the timed events of a guitar track and reads and writes each one as a section of an .ini
 * file. The base serialize writes "type" and "time", and each subclass adds its own keys after it.
 * To read, tryParse is called on an instance of the wanted class: it checks the section's "type"
 * against that instance's typeID, lets the virtual parse build a new object of the subclass, then
 * sets time on the result. Copy and the copy constructors give each subclass a field-by-field
 * duplicate, and DoesHaveSameData compares payloads but not time.
 */
using System;
using Drasaren;
using WelEvaluator = Drasaren.WelEvaluator;

// Model of the guitar tracks in .ini format.
public class TrackEvent
{
	public int time;
	/// <summary>
	/// Starts at -1. serialize and parse never touch it; only the copy constructor carries it over.
	/// </summary>
	public float ftime = -1;

	public TrackEvent() { }
	
	public TrackEvent(TrackEvent copy)
	{
		this.time = copy.time;
		this.ftime = copy.ftime;
	}

	public TrackEvent(int time_)
	{
		time = time_;
	}

	public virtual int typeID()
	{
		return (int)EventType.unknown;
	}

	public virtual void serialize(IniHandler.Section section)
	{
		section.setValue("type", ValueParser.IntToString(this.typeID()));
		section.setValue("time", ValueParser.IntToString(time));
	}

	/// <summary>
	/// Returns null when the section's type id differs from this instance's typeID, so a caller can
	/// try several event classes in turn. time is set here after parse, so overrides of parse need
	/// not read "time" themselves.
	/// </summary>
	public TrackEvent tryParse(IniHandler.Section section)
	{
		if (ValueParser.ParseInt(section.getValue("type")) == this.typeID())
		{
			TrackEvent re = this.parse(section);
			re.time = ValueParser.ParseInt(section.getValue("time"));
			return re;
		}
		return null;
	}

	protected virtual TrackEvent parse(IniHandler.Section section)
	{
		TrackEvent re = new TrackEvent();
		re.time = ValueParser.ParseInt(section.getValue("time"));
		return re;
	}

	public override String ToString()
	{
		return "TrackEvent@" + ValueParser.IntToString(this.time);
	}

	public virtual TrackEvent Copy()
	{
		return new TrackEvent(this);
	}

	/// <summary>
	/// Only the type ids are compared here, not time. Events at different times with equal payloads
	/// count as equal. The overrides cast te to their own class only after this check passes.
	/// </summary>
	public virtual bool DoesHaveSameData(TrackEvent te)
	{
		if (this.typeID() != te.typeID())
			return false;
		return true;

	}
}

public class ChordEvent : TrackEvent
{
	/// <summary>
	/// A parsed event takes its value from the "duration" key, so this default only applies to
	/// events built in code.
	/// </summary>
	public int duration = 192;
	public float fduration;
	/// <summary>
	/// Chord names are not used in the actual program any more, only kept to
	/// provide compatibility to old .ini format.
	/// </summary>
	public String shortName = String.Empty;
	public String longName = String.Empty;
	/// <summary>
	/// the fret to press for each of the six strings, from low E-string to high E-string
	/// -1 means no press (i.e. open string or when muted)
	/// notice: left hand has index 0 of the array; right hand has index 5 of frets/fingers array
	/// </summary>
	public sbyte[] frets = new sbyte[6] {-1,-1,-1,-1,-1,-1};
	/// <summary>
	/// the fingers to use with the corresponding fret - same order as in frets
	/// -1 means no finger used (i.e. open string or when muted)
	/// </summary>
	public sbyte[] fingers = new sbyte[6] { -1, -1, -1, -1, -1, -1};
	/// <summary>
	/// the actions to perform with the corresponding string
	/// </summary>
	public WelEvaluator.ActionType[] actions = new WelEvaluator.ActionType[6];

	/// <summary>
	/// Runs from PPP = 0 up to FFF = 7. Invalid (-1) is the default for every string, and that is
	/// what a section without a "D" key leaves in place.
	/// </summary>
	public enum Dynamic : sbyte
	{
		Invalid = -1,
		PPP,
		PP,
		P,
		MP,
		MF,
		F,
		FF,
		FFF,
	}


	public Dynamic[] dynamics = new Dynamic[6] { Dynamic.Invalid,
												 Dynamic.Invalid,
												 Dynamic.Invalid,
												 Dynamic.Invalid,
												 Dynamic.Invalid,
												 Dynamic.Invalid };

	public ChordEvent() { }
	/// <summary>
	/// Copies element by element into the new instance's own arrays, so later edits to the copy do
	/// not show up in the source.
	/// </summary>
	public ChordEvent(ChordEvent copy) : base(copy) {
		for (int i = 0; i < 6; ++i)
		{
			this.frets[i] = copy.frets[i];
			this.actions[i] = copy.actions[i];
			this.fingers[i] = copy.fingers[i];
			this.dynamics[i] = copy.dynamics[i];
		}
		this.duration = copy.duration;
		this.fduration = copy.fduration;
		this.shortName = copy.shortName;
		this.longName = copy.longName;
	}

	public override int typeID()
	{
		return (int)EventType.chord;
	}

	public override string ToString()
	{
		String re = "ChordEvent" + this.shortName;
		for (int i = 0; i < 6; i++)
		{
			if (frets[i] < 0)
				re += "X";
			else re += frets[i];
		}
		return re + "@" + ValueParser.IntToString(this.time);
	}

	/// <summary>
	/// Writes four comma-separated lists of six values (LH, RH, F, D), one value per string in
	/// array order. Names are written only when they are not empty. On parse, a missing name stays
	/// String.Empty, so empty names survive a round trip.
	/// </summary>
	public override void serialize(IniHandler.Section section)
	{
		base.serialize(section);
		section.setValue("duration", ValueParser.IntToString(this.duration));

		if (!string.IsNullOrEmpty(this.shortName))
			section.setValue("shortName", this.shortName);
		if (!string.IsNullOrEmpty(this.longName))
			section.setValue("longName", this.longName);

		string LHstring = ValueParser.IntToString(this.frets[0]);
		string RHstring = ValueParser.IntToString((int)this.actions[0]);
		string fingerString = ValueParser.IntToString((int)this.fingers[0]);
		string dynamicString = ValueParser.IntToString((int)this.dynamics[0]);
		//Count the number of frets to be played
		int chordCount = 0;
		// The loop stops as soon as the count passes 1, so chordCount ends as 0, 1 or 2. That is
		// enough to tell a single-string event from the rest.
		for (int i = 0; i < 6; i++)
		{
			if (frets[i] >= 0)
				chordCount++;
			//no reason to continue, just to know how the chord exactly looks
			if (chordCount > 1)
				break;
		}
		// If exactly one string is fretted, the stored actions are ignored and RH is built from
		// the frets. Example: frets {-1,-1,3,-1,-1,-1} gives RH "-1,-1,d,-1,-1,-1", where d is
		// ActionType.down. With no string fretted, the stored actions are written unchanged.
		if (chordCount == 1)
			RHstring = ValueParser.IntToString(frets[0] >= 0 ? (int)WelEvaluator.ActionType.down : -1);

		for (int j = 1; j < 6; j++)
		{
			LHstring += "," + ValueParser.IntToString(this.frets[j]);
			//if there is only one fret to be played - play it with a RH down action 
			// - especially relevant for single String visualizations
			RHstring += "," + ValueParser.IntToString(chordCount == 1 ?
													  (frets[j] >= 0 ? (int)WelEvaluator.ActionType.down : -1) :
													  (int)this.actions[j]);
			fingerString += ",";
			fingerString += ValueParser.IntToString(this.fingers[j]);

			// Dynamics are cast to sbyte, so Invalid is written as -1 and parse can cast it
			// straight back.
			dynamicString += "," + "" + ValueParser.IntToString((sbyte)this.dynamics[j]);
		}
		section.setValue("LH", LHstring);
		section.setValue("RH", RHstring);
		// special alias (it requires a little less memory due to names with only one letter
		section.setValue("F", fingerString);
		section.setValue("D", dynamicString);
	}

	/// <summary>
	/// When both forms of a key are present, the long keys leftHand, rightHand and fingers win over
	/// the aliases LH, RH and F. Dynamics are read only from "D". Without a fingers or D list, the
	/// defaults of -1 and Invalid stay in place.
	/// </summary>
	protected override TrackEvent parse(IniHandler.Section section)
	{
		ChordEvent re = new ChordEvent();
		re.duration = ValueParser.ParseInt(section.getValue("duration"));
		if (section["shortName"] != null)
			re.shortName = section.getValue("shortName");
		if (section["longName"] != null)
			re.longName = section.getValue("longName");

		// LH and RH are indexed from 0 to 5 below with no check, so one key of each pair must be
		// present and hold at least six values.
		string[] LH = null;
		if (section["leftHand"] != null)
			LH = section.getValue("leftHand").Split(new char[] { ',' });
		else if (section["LH"] != null)
			LH = section.getValue("LH").Split(new char[] { ',' });

		string[] RH = null;
		if (section["rightHand"] != null)
			RH = section.getValue("rightHand").Split(new char[] { ',' });
		else if (section["RH"] != null)
			RH = section.getValue("RH").Split(new char[] { ',' });
		
		string fingers = null;
		if (section["fingers"] != null)
			fingers = section.getValue("fingers");
		else if (section["F"] != null)
			// special alias
			fingers = section.getValue("F");
		
		if (fingers != null)
		{
			string[] fs = fingers.Split(new char[] { ',' });
			for (int j = 0; j < 6; ++j)
				re.fingers[j] = ValueParser.ParseSbyte(fs[j]);
		}
		
		if (section["D"] != null)
		{
			string[] ds = section.getValue("D").Split(new char[] { ',' });
			for (int j = 0; j < 6; ++j)
				re.dynamics[j] = (Dynamic)ValueParser.ParseSbyte(ds[j]);
		}

		for (int i = 0; i < 6; i++)
		{
			re.frets[i] = ValueParser.ParseSbyte(LH[i]);
			// The RH value is parsed as an int and narrowed to sbyte before the enum cast, which
			// matches the sbyte comparison in DoesHaveSameData.
			re.actions[i] = (WelEvaluator.ActionType)(sbyte)ValueParser.ParseInt(RH[i]);
		}
		return re;
	}

	public override TrackEvent Copy()
	{
		return new ChordEvent(this);
	}

	/// <summary>
	/// Compares duration, both names and all four per-string arrays. time and fduration are not
	/// compared.
	/// </summary>
	public override bool DoesHaveSameData(TrackEvent te)
	{
		if (!base.DoesHaveSameData(te))
			return false;

		ChordEvent ce = (ChordEvent)te;
		if (ce.duration != this.duration)
			return false;
		
		if (ce.longName != this.longName)
			return false;

		if (ce.shortName != this.shortName)
			return false;
		
		for (int i = 0; i < 6; i++)
		{
			if (ce.frets[i] != this.frets[i])
				return false;
			if (ce.fingers[i] != this.fingers[i])
				return false;
			if ((sbyte)ce.actions[i] != (sbyte)this.actions[i])
				return false;
			if ((sbyte)ce.dynamics[i] != (sbyte)this.dynamics[i])
				return false;
		}

		return true;
	}
}

/// <summary>
/// Holds exactly the same data as a chord. Only typeID differs, so its saved section differs from a
/// chord's only by "type".
/// </summary>
public class ArpeggioEvent : ChordEvent
{
	public ArpeggioEvent() { }
	public ArpeggioEvent(ChordEvent copy) : base(copy) { }
	public override int typeID()
	{
		return (int)EventType.arpeggio;
	}
	public override string ToString()
	{
		String re = "ArpggioEvent" + this.shortName;
		for (int i = 0; i < 6; i++)
		{
			if (this.frets[i] < 0)
				re += "X";
			else re += ValueParser.IntToString(this.frets[i]);
		}
		return re + "@" + ValueParser.IntToString(this.time);
	}
	protected override TrackEvent parse(IniHandler.Section section)
	{
		// Reuses the chord parsing, then copies the result into a new ArpeggioEvent so that typeID
		// and later overrides dispatch to this class.
		return new ArpeggioEvent((ChordEvent)base.parse(section));
	}
	public override TrackEvent Copy()
	{
		return new ArpeggioEvent(this);
	}

	/// <summary>
	/// The base check compares typeIDs, so an arpeggio and a chord with identical frets still
	/// compare as different.
	/// </summary>
	public override bool DoesHaveSameData(TrackEvent te)
	{
		return base.DoesHaveSameData(te);
	}
}

/// <summary>
/// Class for changing tempo
/// </summary>
public class TempoChangeEvent : TrackEvent
{
	public int duration;
	public float fduration;
	public int tempo = 0;

	public TempoChangeEvent() { }

	/// <summary>
	/// Any tempo of 0 or below is logged and replaced with 120.
	/// </summary>
	public TempoChangeEvent(int time_, int tempo_) : base(time_)
	{
		if (tempo_ > 0)
			this.tempo = tempo_;
		else
		{
			UnityEngine.Debug.LogWarning("TempoChangeEvent got input tempo of " + tempo_ + " which should be > 0, using 120");
			this.tempo = 120;
		}
	}

	public TempoChangeEvent(TempoChangeEvent copy) : base(copy)
	{
		this.duration = copy.duration;
		this.fduration = copy.fduration;
		this.tempo = copy.tempo;
	}

	public override int typeID()
	{
		return (int)EventType.tempoChange;
	}

	public override void serialize(IniHandler.Section section)
	{
		base.serialize(section);
		section.setValue("tempo", ValueParser.IntToString(this.tempo));
	}
	/// <summary>
	/// Sets tempo straight from the section without the check in the constructor, so a value of 0
	/// or below from a file is kept as it is.
	/// </summary>
	protected override TrackEvent parse(IniHandler.Section section)
	{
		TempoChangeEvent re = new TempoChangeEvent();
		re.tempo = ValueParser.ParseInt(section.getValue("tempo"));
		return re;
	}

	public override TrackEvent Copy()
	{
		return new TempoChangeEvent(this);
	}

	public override string ToString()
	{
		return "TempChangeEvent(" + ValueParser.IntToString(this.tempo) + ")@" + ValueParser.IntToString(this.time);
	}

	public override bool DoesHaveSameData(TrackEvent te)
	{
		if (!base.DoesHaveSameData(te))
			return false;
		TempoChangeEvent tcte = (TempoChangeEvent)te;
		// duration is compared here but never serialized, so any event read back from a file has
		// duration 0.
		return tcte.duration == this.duration && tcte.tempo == this.tempo;
	}
}


/// <summary>
/// Class for changing metrum / beat
/// </summary>
public class BeatChangeEvent : TrackEvent
{
	public float fduration;

	/// <summary>
	/// Defaults to 4/4. A parsed event takes both values from the "nomin" and "denomin" keys.
	/// </summary>
	public int beatNomin = 4;
	public int beatDenomin = 4;

	public BeatChangeEvent() { }

	public BeatChangeEvent(int time_, int beatNomin_, int beatDenomin_) : base(time_)
	{
		this.beatNomin = beatNomin_;
		this.beatDenomin = beatDenomin_;
	}

	public BeatChangeEvent(BeatChangeEvent copy) : base(copy)
	{
		this.beatNomin = copy.beatNomin;
		this.beatDenomin = copy.beatDenomin;
		this.fduration = copy.fduration;
	}

	public override int typeID()
	{
		return (int)EventType.beatChange;
	}

	public override void serialize(IniHandler.Section section)
	{
		base.serialize(section);
		section.setValue("nomin", ValueParser.IntToString(this.beatNomin));
		section.setValue("denomin", ValueParser.IntToString(this.beatDenomin));
	}

	protected override TrackEvent parse(IniHandler.Section section)
	{
		BeatChangeEvent re = new BeatChangeEvent();
		re.beatNomin = ValueParser.ParseInt(section.getValue("nomin"));
		re.beatDenomin = ValueParser.ParseInt(section.getValue("denomin"));
		return re;
	}

	public override TrackEvent Copy()
	{
		return new BeatChangeEvent(this);
	}

	public override string ToString()
	{
		return "BeatChangeEvent("
			+ ValueParser.IntToString(this.beatNomin) + "/"
			+ ValueParser.IntToString(this.beatDenomin) + ")@"
			+ ValueParser.IntToString(this.time);
	}

	public override bool DoesHaveSameData(TrackEvent te)
	{
		if (!base.DoesHaveSameData(te))
			return false;
		BeatChangeEvent bce = (BeatChangeEvent)te;
		return bce.beatNomin == this.beatNomin && bce.beatDenomin == this.beatDenomin;
	}
}

public class MetaEvent : TrackEvent
{
	public int message;

	public MetaEvent() { }

	public MetaEvent(MetaEvent copy) : base(copy)
	{
		this.message = copy.message;
	}

	/// <summary>
	/// This constructor does not chain to base(time_), so time stays 0 until it is set.
	/// </summary>
	public MetaEvent(int message) { this.message = message; }
	public override int typeID()
	{
		return (int)EventType.meta;
	}
	public override String ToString()
	{
		return "MetaEvent " + ValueParser.IntToString(this.message) + "@" + ValueParser.IntToString(this.time);
	}
	public override void serialize(IniHandler.Section section)
	{
		base.serialize(section);
		// Uses the section indexer and int.ToString, while the other classes use setValue and
		// ValueParser. parse reads the key back through ValueParser.ParseInt.
		section["message"] = this.message.ToString();
	}
	protected override TrackEvent parse(IniHandler.Section section)
	{
		MetaEvent re = new MetaEvent();
		re.message = ValueParser.ParseInt(section["message"]);
		return re;
	}

	public override TrackEvent Copy()
	{
		return new MetaEvent(this);
	}

	public override bool DoesHaveSameData(TrackEvent te)
	{
		if (!base.DoesHaveSameData(te))
			return false;
		return ((MetaEvent)te).message == this.message;
	}
}

public class TextEvent : TrackEvent
{
	public string text;
	public int duration;
	public float fduration;
	/// <summary>
	/// Stays notUsed when a section has no "text_type" key.
	/// </summary>
	public TextEventType type = TextEventType.notUsed;

	public TextEvent() { }

	public TextEvent(TextEvent copy) : base(copy)
	{
		this.text = copy.text;
		this.duration = copy.duration;
		this.fduration = copy.fduration;
		this.type = copy.type;
	}

	public TextEvent(string text) { this.text = text; }

	public TextEvent(string text, int duration) { 
		this.text = text;
		this.duration = duration;
	}

	public override int typeID()
	{
		return (int)EventType.text;
	}
	public override String ToString()
	{
		return "TextEvent '" + text + "'@" + ValueParser.IntToString(this.time);
	}
	public override void serialize(IniHandler.Section section)
	{
		base.serialize(section);
		// '=', '[' and ']' are the characters that mark keys and headers in .ini syntax, and a
		// newline would end the entry early. Each one is replaced before writing. The field itself
		// is overwritten, so after serialize this event holds the changed text, and
		// DoesHaveSameData compares that.
		this.text = this.text.Replace('=', '_');
		this.text = this.text.Replace('[', '_');
		this.text = this.text.Replace(']', '_');
		this.text = this.text.Replace('\n', ' ');
		section["text"] = this.text;
		section["text_type"] = ((int)this.type).ToString();
	}

	protected override TrackEvent parse(IniHandler.Section section)
	{
		TextEvent re = new TextEvent();
		re.text = section["text"];
		// "text_type" is optional. int.Parse throws a FormatException when the value is not a
		// number.
		if (section.values.ContainsKey("text_type"))
			re.type = (TextEventType)int.Parse(section["text_type"]);
		return re;
	}

	public override TrackEvent Copy()
	{
		return new TextEvent(this);
	}

	public override bool DoesHaveSameData(TrackEvent te)
	{
		if (!base.DoesHaveSameData(te))
			return false;
		// Only the text is compared; type, duration and time are ignored.
		return ((TextEvent)te).text == this.text;
	}
}
