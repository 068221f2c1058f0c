/*
 * Static helpers for uLink BitStream serialize callbacks that use one call for both writing and
 * reading. Each FuzzySerialize variant, when writing, sends Current only if it differs from Last
 * by more than a threshold, and otherwise sends Last. Both branches put the same fields on the
 * stream, so the reader stays in step and always receives into Current. The 2D variants carry only
 * x and y of a vector, or only the z Euler angle of a rotation. Other helpers pack a float into a
 * char or short over a given range, and test whether a game object has a network view or a
 * NetworkOneOff component.
 */
using System;
using UnityEngine;
using uLink;

public class NetworkHelpers
{
	/// <summary>
	/// Compares squared distance so no square root is taken. ThresholdSq must be squared, for
	/// example 0.01 for a tolerance of 0.1 units, and a distance exactly at the threshold counts as
	/// equal.
	/// </summary>
	public static bool IsApproxEqual(Vector3 Left, Vector3 Right, float ThresholdSq)
	{
		float LenSq = (Left - Right).sqrMagnitude;
		if (LenSq > ThresholdSq)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// True when Current moved more than the squared threshold from Last. With SendZero it is also
	/// true when Current has just reached zero while Last was not zero, so a small final step to
	/// rest still gets sent. The 0.001 passed to IsApproxEqual is a squared distance, about 0.03
	/// units.
	/// </summary>
	static public bool NeedsFuzzySerialize(Vector3 Current, Vector3 Last, float DifferenceSq, bool SendZero)
	{
		bool SyncValue = false;
		float LenSq = (Current - Last).sqrMagnitude;
		if (LenSq > DifferenceSq)
		{
			SyncValue = true;
		}
		else if (SendZero &&
				 NetworkHelpers.IsApproxEqual(Current, Vector3.zero, 0.001f) &&		// Problem for ship speed at 0
				 !NetworkHelpers.IsApproxEqual(Last, Vector3.zero, 0.001f))
		{
			SyncValue = true;
		}
		return SyncValue;
	}

	/// <summary>
	/// Returns true when Current was written or read, and false when Last was written instead. On
	/// reading, only Current changes and Last is untouched.
	/// </summary>
	static public bool FuzzySerialize(ref uLink.BitStream stream, ref Vector3 Current, ref Vector3 Last, float DifferenceSq, bool SendZero)
	{
		if (stream.isWriting == true)
		{
			if (NeedsFuzzySerialize(Current, Last, DifferenceSq, SendZero))
			{
				stream.Serialize(ref Current);
				return true;
			}
			else
			{
				// Resending Last keeps the stream layout fixed, and the receiver gets the
				// previously sent value again instead of the small change.
				stream.Serialize(ref Last);
				return false;
			}
		}
		else
		{
			stream.Serialize(ref Current);
			return true;
		}
	}

	// 2D Fuzzy serialize - this ignores Z-axis distance
	static public bool NeedsFuzzy2DSerialize(Vector3 Current, Vector3 Last, float DifferenceSq, bool SendZero)
	{
		bool SyncValue = false;

		// Ignore Z-axis distance in 2D games
		Vector3 distanceFromLast = Current - Last;
		// With z zeroed, only x/y movement is compared: Current (1,0,5) against Last (1,0,0) gives
		// 0, so it is not synced. The SendZero test below still compares the full 3D vectors with
		// zero.
		distanceFromLast.z = 0.0f;
		
		float distanceFromLastSqMagnitude = distanceFromLast.sqrMagnitude;
		if (distanceFromLastSqMagnitude > DifferenceSq)
		{
			SyncValue = true;
		}
		else if (SendZero &&
				 NetworkHelpers.IsApproxEqual(Current, Vector3.zero, 0.001f) &&		// Problem for ship speed at 0
				 !NetworkHelpers.IsApproxEqual(Last, Vector3.zero, 0.001f))
		{
			SyncValue = true;
		}

		return SyncValue;
	}
	/// <summary>
	/// Only x and y go over the wire in either direction, so on reading Current.z keeps whatever
	/// value it already had.
	/// </summary>
	static public bool Fuzzy2DSerialize(ref uLink.BitStream stream, ref Vector3 Current, ref Vector3 Last, float DifferenceSq, bool SendZero)
	{
		if (stream.isWriting == true)
		{
			// NOTE: If we skip serialize we are still checking to see if the current vector xy is different from the last vector's xy in NeedsFuzzy2DSerialize
			// If they are the same we are guaranteed to skip serializing the result and the current value on the server is already correct from earlier updates
			if (NeedsFuzzy2DSerialize(Current, Last, DifferenceSq, SendZero))
			{
				// Just the x and y
				stream.Serialize(ref Current.x);
				stream.Serialize(ref Current.y);
				return true;
			}
			else
			{
				stream.Serialize(ref Last.x);
				stream.Serialize(ref Last.y);
				return false;
			}
		}
		else
		{
			stream.Serialize(ref Current.x);
			stream.Serialize(ref Current.y);
			return true;
		}
	}

	// Serialize values that change often, like speed and turn rate
	static public void Serialize2D(ref uLink.BitStream stream, ref Vector3 Current)
	{
		stream.Serialize(ref Current.x);
		stream.Serialize(ref Current.y);
	}

	/// <summary>
	/// Quaternion.Angle gives the angle between the two rotations in degrees, so DegreesDifference
	/// is a plain angle, not a squared one.
	/// </summary>
	static public bool NeedsFuzzySerialize(Quaternion Current, Quaternion Last, float DegreesDifference)
	{
		float Angle = Quaternion.Angle(Current, Last);
		if (Angle > DegreesDifference)
		{
			return true;
		}

		return false;
	}

	static public bool FuzzySerialize(ref uLink.BitStream stream, ref Quaternion Current, ref Quaternion Last, float DegreesDifference)
	{
		if (stream.isWriting == true)
		{
			if (NeedsFuzzySerialize(Current, Last, DegreesDifference))
			{
				stream.Serialize(ref Current);
				return true;
			}
			else
			{
				stream.Serialize(ref Last);
				return false;
			}
		}
		else
		{
			stream.Serialize(ref Current);
			return true;
		}
	}

	/// <summary>
	/// Only the z Euler angle is compared. DeltaAngle wraps the difference, so 359 and 1 degrees
	/// differ by 2, not 358.
	/// </summary>
	static public bool NeedsFuzzy2DSerialize(Quaternion Current, Quaternion Last, float DegreesDifference)
	{
		Vector3 Euler0 = Current.eulerAngles;
		Vector3 Euler1 = Last.eulerAngles;

		float diff = Mathf.Abs(Mathf.DeltaAngle(Euler0.z, Euler1.z));
		if (diff > DegreesDifference)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Writes a single float, the z Euler angle of Current or of Last. Reading takes Current's own
	/// Euler angles, replaces z with the received value and rebuilds Current, so the receiver keeps
	/// its own x and y rotation.
	/// </summary>
	static public bool Fuzzy2DSerialize(ref uLink.BitStream stream, ref Quaternion Current, ref Quaternion Last, float DegreesDifference)
	{
		if (stream.isWriting == true)
		{
			Vector3 Euler0 = Current.eulerAngles;
			Vector3 Euler1 = Last.eulerAngles;

			float diff = Mathf.Abs(Mathf.DeltaAngle(Euler0.z, Euler1.z));
			if (diff > DegreesDifference)
			{
				stream.Serialize(ref Euler0.z);
				return true;
			}
			else
			{
				stream.Serialize(ref Euler1.z);
				return false;
			}
		}
		else
		{
			Vector3 Euler = Current.eulerAngles;
			stream.Serialize(ref Euler.z);
			Current = Quaternion.Euler(Euler);
			return true;
		}
	}

	// Serialize values that change often, like speed and turn rate
	static public void Serialize2D(ref uLink.BitStream stream, ref Quaternion Current)
	{
		// Both branches put exactly one float, the z angle, on the stream. Only the reading side
		// rebuilds Current from it.
		if (stream.isWriting)
		{
			Vector3 Euler = Current.eulerAngles;
			stream.Serialize(ref Euler.z);
		}
		else
		{
			Vector3 Euler = Current.eulerAngles;
			stream.Serialize(ref Euler.z);
			Current = Quaternion.Euler(Euler);
		}
	}

	/// <summary>
	/// Maps FloatValue from [Min, Max] onto 0..255 and truncates. For example, Min 0, Max 10 and a
	/// value of 5 give 127.5, sent as 127 and read back as about 4.98. Max must differ from Min.
	/// </summary>
	static public void SerializeFloatAsByte(ref uLink.BitStream stream, ref float FloatValue, float Min, float Max)
	{
		if (stream.isWriting)
		{
			float Ratio = (FloatValue - Min) / (Max - Min);
			char CharValue = (char)(Ratio * 255.0f);
			stream.Serialize(ref CharValue);
		}
		else
		{
			char CharValue = (char)0;
			stream.Serialize(ref CharValue);

			float Ratio = ((float)CharValue) / 255.0f;
			FloatValue = Ratio * (Max - Min) + Min;
		}
	}

	// Converts a float to a 16 bit short over the network
	static public void SerializeFloatAsShort(ref uLink.BitStream stream, ref float FloatValue, float Min, float Max)
	{
		// The 0..1 ratio is scaled to 0..65535 and shifted down by 32767, with the top clamped to
		// 32767. Ratio 1 gives 32768, which clamps to 32767 and is read back as 65534/65535 of the
		// range. Ratio 0 gives -32767, which is read back as Min.
		if (stream.isWriting)
		{
			float Ratio = (FloatValue - Min) / (Max - Min);
			short CharValue = (short)Mathf.Min(Ratio * 65535.0f - Int16.MaxValue, (float)Int16.MaxValue);
			stream.Serialize(ref CharValue);
		}
		else
		{
			short CharValue = 0;
			stream.Serialize(ref CharValue);

			float Ratio = ((float)(CharValue + Int16.MaxValue)) / 65535.0f;		// -MaxValue -> MaxValue to 0 -> 65535
			FloatValue = Ratio * (Max - Min) + Min;
		}
	}

	/// <summary>
	/// True when the object has a uLink NetworkView or a NetworkOneOff component.
	/// </summary>
	static public bool IsServerOnlyCreation(GameObject TestObject)
	{
		bool ServerOnly = TestObject.GetComponent<uLink.NetworkView>() != null || TestObject.GetComponent<NetworkOneOff>() != null;
		return ServerOnly;
	}
}
