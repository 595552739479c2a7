using System.Collections.Generic;
using PhoneGuitarTab.Tablature.GuitarPro;

// The Guitar Pro beats of the loaded song, one per exercise event, for what the tab view draws from the file.
public class GuitarProDataMapper
{
	public List<Beat> LoadedGuitarProBeats = new List<Beat>();

	public void AddLoadedBeats(List<Beat> beats)
	{
		LoadedGuitarProBeats.AddRange(beats);
	}

	// The beat's note on the string, or null.
	public static Note GetNoteOnString(Beat beat, int stringIndex)
	{
		if (beat == null) {
			return null;
		}
		foreach (Note note in beat.Notes) {
			if (note != null && note.StringIndex == stringIndex) {
				return note;
			}
		}
		return null;
	}

	// True if the note runs into the next one (hammer-on, pull-off or slide).
	public static bool HasAnyTyingExpression(Note note)
	{
		return note != null && note.Effects != null &&
			(note.Effects.HammerOnPullOff || note.Effects.Slide == Slide.ShiftSlide || note.Effects.Slide == Slide.LegatoSlide);
	}
}
