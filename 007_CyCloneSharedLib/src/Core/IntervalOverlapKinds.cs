namespace CyClone.Core
{
	/// <summary>
	/// Describes how the first interval lies relative to the second. The sketch after each value
	/// shows the case.
	/// </summary>
	public enum IntervalOverlapKinds
	{
		FirstInsideSecond,				// First [      Second      ] 
		FirstIncludesSecond,			// First [[      Second      ]]
		FirstBeforeAndInsideSecond,		// First [      Second  [  ] ]
		FirstInsideAndAfterSecond,      // First [ [  Second      ]   ] 
		FirstBeforeSecond,				// First [   ]    Second 
		FirstAfterSecond				// Second [   ]    First
	}
}
