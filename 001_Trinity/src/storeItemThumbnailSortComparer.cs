/*
 * Orders StoreItemThumbnailContainer.ItemValues entries for ArrayList.Sort by walking a list of
 * sort keys in priority order. For each pair, the first key on which the two items differ returns
 * -1 or 1, and the sign flips when that key is marked Descending. If every key ties, the items
 * compare equal. When ascending, numeric and string keys put smaller values first, and flag keys
 * put items that have the flag first.
 */
using System;
using System.Collections;

// class to use to compare two items for sorting
public class StoreItemThumbnailSortComparer : IComparer
{
    /// <summary>
    /// Later keys only break ties left by earlier ones; an empty array makes every pair equal.
    /// </summary>
    public StoreItemThumbnailContainer.ThumbnailSortParams[] SortingOrder = null;
    
    public StoreItemThumbnailSortComparer(StoreItemThumbnailContainer.ThumbnailSortParams[] parms)
    {
        // The array is held by reference, so later changes to it affect later comparisons.
        SortingOrder = parms;  
    }
    
    public int Compare(System.Object x, System.Object y)
    {
        // Both arguments must be ItemValues; any other type makes the cast throw.
        StoreItemThumbnailContainer.ItemValues xValues = (StoreItemThumbnailContainer.ItemValues)x;
        StoreItemThumbnailContainer.ItemValues yValues = (StoreItemThumbnailContainer.ItemValues)y;


        foreach (StoreItemThumbnailContainer.ThumbnailSortParams tp in SortingOrder)
        {
            // Ascending gives -1 for less and 1 for greater, and Descending swaps them. For
            // example, with IGC_COST descending, x at 100 and y at 50 returns -1, so x comes
            // first.
            int lessResult = ( (  tp.Descending )? 1 : -1);
            int greaterResult = ( ( !tp.Descending )? 1 : -1);
            // Flag keys reuse the same signs: when ascending, an item that has the flag while its
            // partner lacks it gets -1 and sorts first; when descending it sorts last.
            int orderedResult = lessResult;
            int reverseOrderedResult = greaterResult;

            switch (tp.SortType)
            {
                case StoreItemThumbnailContainer.ThumbnailSortOptions.OPTION_ID:
                    if (xValues.optionID < yValues.optionID)
                    {
                        return lessResult;
                    }
                    else if (yValues.optionID < xValues.optionID)
                    {
                        return greaterResult;
                    }
                    break;

                case StoreItemThumbnailContainer.ThumbnailSortOptions.NAME:
                    // String.CompareTo uses the current culture's rules, so name order can vary
                    // between locales.
                    int nameResult = xValues.name.CompareTo(yValues.name);
                    if (nameResult < 0)
                    {
                        return lessResult;
                    }
                    else if (nameResult > 0)
                    {
                        return greaterResult;
                    }
                    break;

                case StoreItemThumbnailContainer.ThumbnailSortOptions.IAP_COST:
                    if (xValues.iapCost < yValues.iapCost)
                    {
                        return lessResult;
                    }
                    else if (yValues.iapCost < xValues.iapCost)
                    {
                        return greaterResult;
                    }
                    break;

                case StoreItemThumbnailContainer.ThumbnailSortOptions.IGC_COST:
                    if (xValues.igcCost < yValues.igcCost)
                    {
                        return lessResult;
                    }
                    else if (yValues.igcCost < xValues.igcCost)
                    {
                        return greaterResult;
                    }
                    break;

                case StoreItemThumbnailContainer.ThumbnailSortOptions.PC_COST:
                    if (xValues.pcCost < yValues.pcCost)
                    {
                        return lessResult;
                    }
                    else if (yValues.pcCost < xValues.pcCost)
                    {
                        return greaterResult;
                    }
                    break;

                case StoreItemThumbnailContainer.ThumbnailSortOptions.IS_ON_SALE:
                    if (xValues.onSale && !yValues.onSale)
                    {
                        return orderedResult;
                    }
                    else if (yValues.onSale && !xValues.onSale)
                    {
                        return reverseOrderedResult;
                    }
                    break;

                case StoreItemThumbnailContainer.ThumbnailSortOptions.PARENT_OPTION_ID:
                    if (xValues.parentOptionID < yValues.parentOptionID)
                    {
                        return lessResult;
                    }
                    else if (yValues.parentOptionID < xValues.parentOptionID)
                    {
                        return greaterResult;
                    }
                    break;

                case StoreItemThumbnailContainer.ThumbnailSortOptions.IS_OWNED:
                    if (xValues.owned && !yValues.owned)
                    {
                        return orderedResult;
                    }
                    else if (yValues.owned && !xValues.owned)
                    {
                        return reverseOrderedResult;
                    }
                    break;

                case StoreItemThumbnailContainer.ThumbnailSortOptions.IS_FREE:
                    if (xValues.free && !yValues.free)
                    {
                        return orderedResult;
                    }
                    else if (yValues.free && !xValues.free)
                    {
                        return reverseOrderedResult;
                    }
                    break;

                case StoreItemThumbnailContainer.ThumbnailSortOptions.IS_OWNED_OR_FREE:
                    // Owned and free count as one flag: an item that is either sorts ahead of one
                    // that is neither. If both items have it, or both lack it, the next key
                    // decides.
                    if (xValues.owned || xValues.free)
                    {
                        if (!yValues.owned && !yValues.free)
                        {
                            return orderedResult;
                        }
                    }
                    if (yValues.owned || yValues.free)
                    {
                        if (!xValues.owned && !xValues.free)
                        {
                            return reverseOrderedResult;
                        }
                    }
                    break;

                case StoreItemThumbnailContainer.ThumbnailSortOptions.CATEGORY_NAME:
                    // category holds the option's Type and is compared with culture rules, like
                    // names.
                    int catNameResult = xValues.category.CompareTo(yValues.category);
                    if (catNameResult < 0)
                    {
                        return lessResult;
                    }
                    else if (catNameResult > 0)
                    {
                        return greaterResult;
                    }
                    break;

                case StoreItemThumbnailContainer.ThumbnailSortOptions.CATEGORY_INDEX:
                    // Types missing from the container's categories carry -1, so when ascending
                    // they come before every listed category.
                    if (xValues.categoryIndex < yValues.categoryIndex)
                    {
                        return lessResult;
                    }
                    else if (yValues.categoryIndex < xValues.categoryIndex)
                    {
                        return greaterResult;
                    }
                    break;
            }
        }

        // Every key tied, or no keys were given.
        return 0;
    }
}
