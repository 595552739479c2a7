// Stand-in for the "PhoneGuitarTab" Guitar Pro reader: reads Guitar Pro 3, 4 and 5 files (the version string at
// the file's head decides) into the model of GpModel.cs; the parts the app does not read are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PhoneGuitarTab.Tablature.GuitarPro
{
    public static class GpFactory
    {
        public static GpFile CreateFile(Stream stream)
        {
            return new GpReader(stream).Read();
        }
    }

    class GpReader
    {
        readonly BinaryReader input;
        int major, minor;

        public GpReader(Stream stream)
        {
            input = new BinaryReader(stream, Encoding.GetEncoding("ISO-8859-1"));
        }

        bool V4 { get { return major >= 4; } }
        bool V5 { get { return major >= 5; } }

        public GpFile Read()
        {
            var file = new GpFile();
            try
            {
                file.Version = ByteSizeString(30);
                if (!file.Version.StartsWith("FICHIER GUITAR PRO v")) throw new InvalidDataException("not a Guitar Pro file");
                major = file.Version[20] - '0';
                minor = file.Version.Length > 23 ? int.Parse(file.Version.Substring(22, 2)) : 0;
                if (major < 3 || major > 5) throw new InvalidDataException("unsupported Guitar Pro version " + file.Version.Substring(19));
                ReadSong(file);
            }
            catch (EndOfStreamException)
            {
                throw new InvalidDataException("Guitar Pro file ends too early");
            }
            return file;
        }

        void ReadSong(GpFile file)
        {
            var header = file.Header;
            header.Title = IntByteSizeString();
            header.Subtitle = IntByteSizeString();
            header.Artist = IntByteSizeString();
            header.Album = IntByteSizeString();
            IntByteSizeString(); // words or author
            if (V5) IntByteSizeString(); // music
            header.Copyright = IntByteSizeString();
            header.Tab = IntByteSizeString();
            header.Instructions = IntByteSizeString();
            for (int n = input.ReadInt32(); n > 0; n--) IntByteSizeString(); // notice
            if (!V5) input.ReadBoolean(); // triplet feel
            if (V4)
            {
                header.Lyrics.TrackNumber = input.ReadInt32();
                for (int i = 0; i < 5; i++)
                {
                    header.Lyrics.MeasureNumbers[i] = input.ReadInt32();
                    header.Lyrics.Lines[i] = IntSizeString();
                }
            }
            if (V5)
            {
                if (minor > 0) Skip(19); // master effect
                Skip(30); // page size and margins
                for (int i = 0; i < 10; i++) IntByteSizeString(); // page header and footer texts
                IntByteSizeString(); // tempo name
            }
            header.AdditionalInfo.Tempo = input.ReadInt32();
            if (V5 && minor > 0) input.ReadBoolean(); // hide tempo
            if (V5) { input.ReadSByte(); input.ReadInt32(); } // key, octave
            else if (V4) { input.ReadSByte(); Skip(3); input.ReadSByte(); }
            else input.ReadInt32();
            for (int i = 0; i < 64; i++)
            {
                var channel = header.AdditionalInfo.MidiChannels[i] = new MidiChannel();
                channel.Instrument = input.ReadInt32();
                channel.Volume = input.ReadByte();
                channel.Balance = input.ReadByte();
                channel.Chorus = input.ReadByte();
                channel.Reverb = input.ReadByte();
                channel.Phaser = input.ReadByte();
                channel.Tremolo = input.ReadByte();
                Skip(2);
            }
            if (V5) Skip(19 * 2 + 4); // musical directions, master reverb
            int measureCount = input.ReadInt32();
            int trackCount = input.ReadInt32();
            var body = file.Body;
            body.Measures = new Measure[measureCount];
            for (int m = 0; m < measureCount; m++) body.Measures[m] = ReadMeasureHeader(m, m > 0 ? body.Measures[m - 1] : null);
            body.Tracks = new Track[trackCount];
            for (int t = 0; t < trackCount; t++) body.Tracks[t] = ReadTrack();
            if (V5) Skip(minor > 0 ? 1 : 2);
            body.MeasureTrackPairs = new MeasureTrackPair[measureCount * trackCount];
            for (int m = 0; m < measureCount; m++)
                for (int t = 0; t < trackCount; t++)
                    body.MeasureTrackPairs[m * trackCount + t] = ReadMeasure(body.Tracks[t]);
        }

        Measure ReadMeasureHeader(int index, Measure previous)
        {
            var measure = new Measure();
            if (previous != null)
            {
                measure.NumeratorSignature = previous.NumeratorSignature;
                measure.DenominatorSignature = previous.DenominatorSignature;
            }
            if (V5 && index > 0) Skip(1);
            int flags = input.ReadByte();
            if ((flags & 0x01) != 0) measure.NumeratorSignature = input.ReadByte();
            if ((flags & 0x02) != 0) measure.DenominatorSignature = input.ReadByte();
            measure.IsRepeatOpen = (flags & 0x04) != 0;
            if ((flags & 0x08) != 0) measure.RepeatClose = input.ReadByte() - (V5 ? 1 : 0);
            if (!V5 && (flags & 0x10) != 0) measure.AlternateEnding = 1 << (input.ReadByte() - 1);
            if ((flags & 0x20) != 0)
            {
                measure.PresenceMarker = new Marker { Name = IntByteSizeString() };
                Skip(4); // colour
            }
            if ((flags & 0x40) != 0) Skip(2); // key signature
            if (V5)
            {
                if ((flags & 0x10) != 0) measure.AlternateEnding = input.ReadByte();
                if ((flags & 0x03) != 0) Skip(4); // beam groups
                if ((flags & 0x10) == 0) Skip(1);
                Skip(1); // triplet feel
            }
            return measure;
        }

        Track ReadTrack()
        {
            var track = new Track();
            if (V5) Skip(1);
            int flags = input.ReadByte();
            track.IsDrumsTrack = (flags & 0x01) != 0;
            track.Name = ByteSizeString(40);
            track.StringNumber = input.ReadInt32();
            var highestFirst = new int[7];
            for (int i = 0; i < 7; i++) highestFirst[i] = input.ReadInt32();
            for (int i = 0; i < track.StringNumber && i < 7; i++) track.StringTuning[i] = highestFirst[track.StringNumber - 1 - i];
            input.ReadInt32(); // port
            track.Channel = input.ReadInt32() - 1;
            input.ReadInt32(); // effect channel
            track.FretCount = input.ReadInt32();
            track.Capo = input.ReadInt32();
            Skip(4); // colour
            if (V5) Skip(minor > 0 ? 49 : 44); // track and sound settings
            if (V5 && minor > 0) { IntByteSizeString(); IntByteSizeString(); } // sound bank effect
            return track;
        }

        MeasureTrackPair ReadMeasure(Track track)
        {
            var pair = new MeasureTrackPair();
            for (int voice = 0; voice < (V5 ? 2 : 1); voice++)
                for (int n = input.ReadInt32(); n > 0; n--)
                {
                    Beat beat = ReadBeat(track);
                    if (voice == 0) pair.Beats.Add(beat);
                }
            if (V5) Skip(1); // line break
            return pair;
        }

        Beat ReadBeat(Track track)
        {
            var beat = new Beat();
            int flags = input.ReadByte();
            if ((flags & 0x40) != 0)
            {
                int status = input.ReadByte();
                beat.EmptyBit = status == 0x00;
                beat.RestBit = status == 0x02;
            }
            beat.IsDotted = (flags & 0x01) != 0;
            beat.Duration = (Duration)input.ReadSByte();
            if ((flags & 0x20) != 0) beat.Tuplet = input.ReadInt32();
            if ((flags & 0x02) != 0) beat.ChordDiagram = ReadChordDiagram();
            if ((flags & 0x04) != 0) beat.Text = IntByteSizeString();
            if ((flags & 0x08) != 0) ReadBeatEffects();
            if ((flags & 0x10) != 0) beat.MixTableChange = ReadMixTableChange();
            int strings = input.ReadByte();
            var notes = new List<Note>();
            for (int s = 6; s >= 0; s--)
                if ((strings & (1 << s)) != 0) notes.Add(ReadNote(track.StringNumber - 1 - (6 - s)));
            beat.Notes = notes.ToArray();
            if (V5 && (input.ReadInt16() & 0x0800) != 0) Skip(1);
            return beat;
        }

        ChordDiagram ReadChordDiagram()
        {
            var chord = new ChordDiagram();
            if (!V4)
            {
                input.ReadInt32(); // format
                chord.Name = IntByteSizeString();
                chord.FirstFret = input.ReadInt32();
                for (int i = 0; i < 7; i++) chord.Frets[i] = i < 6 && chord.FirstFret != 0 ? input.ReadInt32() : -1;
                return chord;
            }
            Skip(1 + 1 + 3 + 3 + 4 + 4 + 1); // format, sharp, blank, root, type, extension, bass, tonality, add
            chord.Name = ByteSizeString(21);
            Skip(2 + 3); // blank, fifth, ninth, eleventh
            chord.FirstFret = input.ReadInt32();
            for (int i = 0; i < 7; i++) chord.Frets[i] = input.ReadInt32();
            Skip(1 + 5 + 5 + 5 + 7 + 1 + 7 + 1); // barres, omissions, fingerings, show fingering
            return chord;
        }

        void ReadBeatEffects()
        {
            int flags1 = input.ReadByte();
            int flags2 = V4 ? input.ReadByte() : 0;
            if ((flags1 & 0x20) != 0)
            {
                if (V4) input.ReadSByte();
                else if (input.ReadByte() == 0) input.ReadInt32();
            }
            if ((flags2 & 0x04) != 0) ReadBend();
            if ((flags1 & 0x40) != 0) Skip(2); // stroke
            if ((flags2 & 0x02) != 0) Skip(1); // pick stroke
        }

        MixTableChange ReadMixTableChange()
        {
            var mix = new MixTableChange();
            input.ReadSByte(); // instrument
            if (V5) Skip(16);
            var values = new int[6];
            for (int i = 0; i < 6; i++) values[i] = input.ReadSByte();
            if (V5) IntByteSizeString(); // tempo name
            mix.Tempo = input.ReadInt32();
            foreach (int v in values) if (v >= 0) Skip(1);
            if (mix.Tempo >= 0) { Skip(1); if (V5 && minor > 0) Skip(1); }
            if (V4) Skip(1); // apply to all tracks
            if (V5) { Skip(1); if (minor > 0) { IntByteSizeString(); IntByteSizeString(); } }
            return mix;
        }

        Note ReadNote(int stringIndex)
        {
            var note = new Note { StringIndex = stringIndex };
            int flags = input.ReadByte();
            if ((flags & 0x20) != 0)
            {
                int type = input.ReadByte();
                note.IsTieNote = type == 2;
                note.IsDeadNote = type == 3;
            }
            if (!V5 && (flags & 0x01) != 0) Skip(2); // duration, tuplet
            if ((flags & 0x10) != 0) input.ReadSByte(); // dynamic
            if ((flags & 0x20) != 0) note.FretNumber = input.ReadSByte();
            if ((flags & 0x80) != 0)
            {
                note.FingeringLeftHand = (Fingering)input.ReadSByte();
                input.ReadSByte();
            }
            if (V5)
            {
                if ((flags & 0x01) != 0) input.ReadDouble();
                input.ReadByte();
            }
            if ((flags & 0x08) != 0) ReadNoteEffects(note.Effects);
            return note;
        }

        void ReadNoteEffects(EffectsOnNote effects)
        {
            int flags1 = input.ReadByte();
            int flags2 = V4 ? input.ReadByte() : 0;
            if ((flags1 & 0x01) != 0) effects.Bend = ReadBend();
            effects.HammerOnPullOff = (flags1 & 0x02) != 0;
            if (!V4 && (flags1 & 0x04) != 0) effects.Slide = Slide.ShiftSlide;
            if ((flags1 & 0x10) != 0) Skip(V5 ? 5 : 4); // grace note
            if ((flags2 & 0x04) != 0) Skip(1); // tremolo picking
            if ((flags2 & 0x08) != 0) effects.Slide = (Slide)input.ReadSByte();
            if ((flags2 & 0x10) != 0)
            {
                int type = input.ReadSByte();
                if (V5 && type == 2) Skip(3);
                else if (V5 && type == 3) Skip(1);
            }
            if ((flags2 & 0x20) != 0) Skip(2); // trill
        }

        Bend ReadBend()
        {
            var bend = new Bend { Type = (BendType)input.ReadSByte(), Value = input.ReadInt32() };
            for (int n = input.ReadInt32(); n > 0; n--) Skip(4 + 4 + 1); // points
            return bend;
        }

        void Skip(int count)
        {
            if (input.ReadBytes(count).Length < count) throw new EndOfStreamException();
        }

        // A byte length, then a field of size bytes (or of that length when size is 0).
        string ByteSizeString(int size)
        {
            int length = input.ReadByte();
            byte[] bytes = input.ReadBytes(size > 0 ? size : length);
            if (bytes.Length < (size > 0 ? size : length)) throw new EndOfStreamException();
            return Encoding.GetEncoding("ISO-8859-1").GetString(bytes, 0, Math.Min(length, bytes.Length));
        }

        string IntByteSizeString()
        {
            input.ReadInt32();
            return ByteSizeString(0);
        }

        string IntSizeString()
        {
            int length = input.ReadInt32();
            byte[] bytes = input.ReadBytes(length);
            if (bytes.Length < length) throw new EndOfStreamException();
            return Encoding.GetEncoding("ISO-8859-1").GetString(bytes);
        }
    }
}
