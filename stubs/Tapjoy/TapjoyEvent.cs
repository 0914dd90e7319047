// Stands in for the Tapjoy SDK's TapjoyEvent: the event that ITapjoyEvent's callbacks
// (src/TapjoyDefinitions.cs) are about. The offer wall is not on this platform, so none is made.
public class TapjoyEvent
{
}
