using System.Collections.Generic;
using UnityEngine;
using PhoneGuitarTab.Tablature.GuitarPro;

// Indentifies sections of the tracks for 12FT. It's not optimal to have a section just repeat,
// for this reason the sections will not (necessarily) point to the same sections as the
// Guitar Pro file does. If for instance the player has practiced the Chorus in this section
// 10 times, and it needs slowing down, the section will be identified until next persons
// playable presence marker.
// REALLY IMPORTANT: No matter what we do, the point in time and location of choosing a
// particular section is always at a presence marker.
public class GuitarProTimeSection
{
    public GuitarProTimeSection(string sectionId, int firstMeasureIndex, int lastMeasureIndex, int firstExerciseEventIndex = -1, int lastExerciseEventIndex = -1)
    {
        SectionId = sectionId;
        FirstMeasureIndex = firstMeasureIndex;
        LastMeasureIndex = lastMeasureIndex;
        FirstExerciseEventIndex = firstExerciseEventIndex;
        LastExerciseEventIndex = lastExerciseEventIndex;
    }

    // Something between "verse", "intro", "outro", etc.
    public string SectionId { get; set; }

    // Rolled out measure ids to first and last measure in this section.
    // This section is inclusive of the last measure.
    public int FirstMeasureIndex { get; set; }
    public int LastMeasureIndex { get; set; }

    // The sections may be specified by a range inside the 12FT exercise
    // events list.
    public int FirstExerciseEventIndex { get; set; }
    public int LastExerciseEventIndex { get; set; }
        
    public int GetExerciseEventsCount()
    {
        // A -1 on either end means there is no event range, so the count is zero.
        if (FirstExerciseEventIndex == -1 || LastExerciseEventIndex == -1)
        {
            return 0;
        }

        // Both ends are inclusive, so events 3 to 7 give 5.
        int count = LastExerciseEventIndex - FirstExerciseEventIndex + 1;

        return count;
    }

    public static List<GuitarProTimeSection> GetSections(GpFile gpFile)
    {
        Measure[] measures = gpFile.Body.Measures;
        int[] rolledOutMeasureIds = GuitarProFileTool.RolloutMeasureIndicesForMeasures(measures);
        List<GuitarProTimeSection> sections = new List<GuitarProTimeSection>();
        GuitarProTimeSection activeSection = null;

        int measureCount = rolledOutMeasureIds.Length;
        for (int i = 0; i < measureCount; i++)
        {
            // i counts rolled-out playback positions, and these positions are what the sections
            // store. rolledOutMeasureIds maps each position back to its measure in the file, so a
            // repeated measure gets several positions.
            Measure measure = measures[rolledOutMeasureIds[i]];
            // Every marker opens a new section, even when its name repeats an earlier one.
            // Measures before the first marker belong to no section.
            if (measure.PresenceMarker != null)
            {
                // Create new section
                GuitarProTimeSection newSection = new GuitarProTimeSection(measure.PresenceMarker.Name, i, i);
                activeSection = newSection;

                // Add the section to list
                sections.Add(newSection);
            }

            // Update the last measure encountered in the active section
            if (activeSection != null)
            {
                // This runs for every measure, so a section ends on the measure just before the
                // next marker, or on the final measure.
                activeSection.LastMeasureIndex = i;
            }
        }

        // The magical little thing that will truly create at least something always...
        // If there are no sections, we add a section that is just the whole song
        if (sections.Count == 0)
        {
            // With no measures at all, this range is 0 to -1.
            GuitarProTimeSection entireSongSection = new GuitarProTimeSection("Full song", 0, measureCount - 1);
            sections.Add(entireSongSection);
        }

        return sections;
    }
}
