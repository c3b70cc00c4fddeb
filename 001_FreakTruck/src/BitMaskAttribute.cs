/*
 * Unity property attribute holding the enum type named for the marked field.
 */
using UnityEngine;

public class BitMaskAttribute : PropertyAttribute
{
	public System.Type propType;
	public BitMaskAttribute(System.Type aType)
	{
		propType = aType;
	}
}
