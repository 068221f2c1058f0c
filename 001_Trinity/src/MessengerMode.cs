/// <summary>
/// Whether a Messenger broadcast that reaches no listener is reported (REQUIRE_LISTENER) or passes silently.
/// </summary>
public enum MessengerMode
{
	DONT_REQUIRE_LISTENER,
	REQUIRE_LISTENER,
}
