// Tags of the music and effect items; an item is found by its tag's name.
public class AudioTag
{
	public enum AudioTagMusic { Menu, Game }

	// None plays nothing.
	public enum AudioTagEffect { None, Click, Hit }
}
