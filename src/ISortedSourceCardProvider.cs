/*
 * Picks the first card among a list of EntityOption values and returns it as a string.
 */
using MatchLogic;
using System.Collections.Generic;

public interface ISortedSourceCardProvider
{
    public string GetFirstCardAmongValidOptions(List<EntityOption> options);
}
