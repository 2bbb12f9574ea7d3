namespace DrawingVALMETRA
{	/// <summary>
	///////////////////////////// Направления штриха ///////////////////////////////////////////
	/// </summary>
	public enum Dash{Solid = 0, Dash = 1}
}
