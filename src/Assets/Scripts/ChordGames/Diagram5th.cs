// Game 5: only the chord's name is shown and the player plays it from memory.
public class Diagram5th : Diagram4th
{
}
