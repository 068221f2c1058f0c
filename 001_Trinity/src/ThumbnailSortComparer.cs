 /*
  * Orders ShipValues entries for ShipThumbnailContainer's ArrayList sort by walking SortingOrder
  * in order of precedence. The first parameter that tells two entries apart decides the result; a
  * tie on one falls through to the next, and a tie on all of them returns 0. Since ArrayList.Sort
  * is not stable, entries that tie on every parameter keep no guaranteed relative order.
  */
 using System;
using System.Collections;

public class ThumbnailSortComparer : IComparer
{
	/// <summary>
	/// Sort parameters, highest precedence first; when the array is empty, every pair compares
	/// equal.
	/// </summary>
	public ShipThumbnailContainer.ThumbnailSortParams[] SortingOrder;
	
	public ThumbnailSortComparer( ShipThumbnailContainer.ThumbnailSortParams[] parms )
	{
		SortingOrder = parms;
	}
	
    public int Compare( object x, object y )
    {
		ShipThumbnailContainer.ShipValues a = (ShipThumbnailContainer.ShipValues)x;
		ShipThumbnailContainer.ShipValues b = (ShipThumbnailContainer.ShipValues)y;
		
		// cycle through the ranking option until we hit one that succeeds
		foreach( ShipThumbnailContainer.ThumbnailSortParams parm in SortingOrder )
		{
			// With Descending false, descending is -1 and ascending is 1, so numeric and name keys
			// put the smaller value first; Descending true swaps both signs.
			int descending = ( parm.Descending ) ? 1 : -1;
			int ascending = ( parm.Descending ) ? -1 : 1;
			
			// In the flag cases, the entry that has the flag gets optionA. For example, IS_OWNED
			// with Descending false, a owned and b not, returns -1, which places a before b;
			// Descending true returns 1 and moves owned entries after the others.
			int optionA = descending;
			int optionB = ascending;
			
			switch( parm.SortType )
			{
				case ShipThumbnailContainer.ThumbnailSortOptions.OPTION_ID:
					// Example: optionIDs 3 and 7 with Descending false return -1, so 3 comes
					// first; with Descending true they return 1.
					if( a.optionID < b.optionID )
					{
						return descending;
					}
					else if( b.optionID < a.optionID )
					{
						return ascending;
					}					
					// Equal IDs break out to the next sort parameter rather than returning.
					break;
				
				case ShipThumbnailContainer.ThumbnailSortOptions.SHIP_LIST_PREFAB_ORDER:
					if( a.index < b.index )
					{
						return descending;
					}
					else if( b.index < a.index )
					{
						return ascending;
					}
					break;
					
				case ShipThumbnailContainer.ThumbnailSortOptions.IS_FREE:
					if( a.free == true && b.free == false )
					{
						return optionA;
					}
					else if( b.free == true && a.free == false )
					{
						return optionB;
					}
					break;
				
				case ShipThumbnailContainer.ThumbnailSortOptions.IS_FREE_NOT_OWNED:
					// Only free entries that are not owned count, so an owned free entry ranks
					// with the non-free ones.
					bool freealone_a = ( a.free && !a.owned );
					bool freealone_b = ( b.free && !b.owned );
					if( freealone_a == true && freealone_b == false )
					{
						return optionA;
					}
					else if( freealone_b == true && freealone_a == false )
					{
						return optionB;
					}
					break;
					
				case ShipThumbnailContainer.ThumbnailSortOptions.IS_OWNED:
					if( a.owned == true && b.owned == false )
					{
						return optionA;
					}
					else if( b.owned == true && a.owned == false )
					{
						return optionB;
					}
					break;
					
				case ShipThumbnailContainer.ThumbnailSortOptions.IS_OWNED_NOT_FREE:
					bool payalone_a = ( a.owned && !a.free );
					bool payalone_b = ( b.owned && !b.free );
					if( payalone_a == true && payalone_b == false )
					{
						return optionA;
					}
					else if( payalone_b == true && payalone_a == false )
					{
						return optionB;
					}
					break;
					
				case ShipThumbnailContainer.ThumbnailSortOptions.IS_PLAYABLE:
					// Owned or free counts as playable.
					bool playable_a = ( a.owned || a.free );
					bool playable_b = ( b.owned || b.free );
					if( playable_a == true && playable_b == false )
					{
						return optionA;
					}
					else if( playable_b == true && playable_a == false )
					{
						return optionB;
					}
					break;
					
				case ShipThumbnailContainer.ThumbnailSortOptions.IS_BUYABLE:
					// Not owned and not coming soon counts as buyable; free entries that are not
					// owned qualify too.
					bool buyable_a = ( !a.owned && !a.comingSoon );
					bool buyable_b = ( !b.owned && !b.comingSoon );
					if( buyable_a == true && buyable_b == false )
					{
						return optionA;
					}
					else if( buyable_b == true && buyable_a == false )
					{
						return optionB;
					}
					break;
					
				case ShipThumbnailContainer.ThumbnailSortOptions.IS_COMING_SOON:
					if( a.comingSoon == true && b.comingSoon == false )
					{
						return optionA;
					}
					else if( b.comingSoon == true && a.comingSoon == false )
					{
						return optionB;
					}
					break;
					
				case ShipThumbnailContainer.ThumbnailSortOptions.SHIP_NAME:
					// String.CompareTo compares culture-sensitively, so the result follows the
					// current culture's rules rather than plain character codes.
					int nameSortValue = a.name.CompareTo( b.name );
					if( nameSortValue < 0)
					{
						return descending;
					}
					else if( nameSortValue > 0 )
					{
						return ascending;
					}
					break;
					
				case ShipThumbnailContainer.ThumbnailSortOptions.IS_ON_SALE:
					if( a.onSale && !b.onSale )
					{
						return optionA;
					}
					else if( b.onSale && !a.onSale )
					{
						return optionB;
					}
					break;

				case ShipThumbnailContainer.ThumbnailSortOptions.RECOMMENDED:
					if( a.recommended && !b.recommended )
					{
						return optionA;
					}
					else if( b.recommended && !a.recommended )
					{
						return optionB;
					}
					break;
			}
		}
		
		// both values are equal
        return 0;
    }
}
