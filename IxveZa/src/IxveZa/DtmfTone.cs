namespace IxveZa
{
	public enum DtmfTone
	{
		/// <summary>
		/// Values follow declaration order, Zero to Nine as 0 to 9, Star 10 and Pound 11;
		/// reordering changes them.
		/// </summary>
		Zero, One, Two, Three, Four, Five, Six, Seven, Eight, Nine, Star, Pound
	}
}
