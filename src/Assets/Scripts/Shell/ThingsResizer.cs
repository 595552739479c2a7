// The pulse of a chord diagram's dot (ChordBoard): the same as ThingsResizerManyTimes.
public class ThingsResizer : ThingsResizerManyTimes
{
}
