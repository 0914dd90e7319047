/*
 * Keeps the flying numbers currently shown. As each one is added, it is nudged to a nearby screen
 * offset where its rectangle clears all the others.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class FlyingNumberList {
	private List<UIFlyingNumber> _numbers = new List<UIFlyingNumber>(4);

	public void Add(UIFlyingNumber number) {
		float num = 10f;
		Vector2 deltaPosition = Vector2.zero;
		// Grid steps are 10 units, so (1,-1) becomes (10,-10). The loop stops at the first clear
		// offset; if none is clear, the last one tried is kept.
		foreach (IntCoords item in Useful.GetSpiral()) {
			deltaPosition = new Vector2((float)item.X * num, (float)item.Y * num);
			Rect rect = number.GetBoundingRect(deltaPosition);
			if (!_numbers.Any((UIFlyingNumber a) => IsOverlap(a.GetBoundingRect(Vector2.zero), rect))) {
				break;
			}
		}
		number.ShiftScreenPosition(deltaPosition);
		_numbers.Add(number);
	}

	public void Remove(UIFlyingNumber number) {
		_numbers.Remove(number);
	}

	private static bool IsOverlap(Rect r1, Rect r2) {
		// Edges that only touch count as overlapping, because only strict gaps return false.
		if (r1.yMax < r2.yMin) {
			return false;
		}
		if (r1.yMin > r2.yMax) {
			return false;
		}
		if (r1.xMax < r2.xMin) {
			return false;
		}
		if (r1.xMin > r2.xMax) {
			return false;
		}
		return true;
	}
}
