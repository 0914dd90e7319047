// Stands in for the Tapjoy SDK's TapjoyEventRequest: an action that a TapjoyEvent asks for
// (ITapjoyEvent.DidRequestAction, src/TapjoyDefinitions.cs). None is ever made on this platform.
public class TapjoyEventRequest
{
}
