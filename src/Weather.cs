/// <summary>
/// The current weather of the player's city: wind, weather and sun as the server's stats hold them.
/// </summary>
public class Weather
{
	public float wind;
	public float weather;
	public float sun;
}
