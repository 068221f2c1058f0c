/*
 * Orders ActStageList.ItemValues entries by ascending stageIndex; an argument of any other type
 * fails at the cast.
 */
using System;
using System.Collections;

public class ActStageItemThumbnailSortComparer : IComparer
{
    public int Compare(object x, object y)
    {
		ActStageList.ItemValues x1 = (ActStageList.ItemValues)(x);
		ActStageList.ItemValues y1 = (ActStageList.ItemValues)(y);
		return x1.stageIndex.CompareTo(y1.stageIndex);
	}
}
