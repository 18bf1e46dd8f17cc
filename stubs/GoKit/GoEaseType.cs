// A small stand-in replacement for the GoKit tween library, written from its callers in src/.

public enum GoEaseType
{
	Linear,
	BackOut,
	QuadOut
}

public enum GoShakeType
{
	Position
}
