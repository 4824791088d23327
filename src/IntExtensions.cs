/*
 * Returns the ASCII digit found at a decimal place, place zero being ones.
 */
using UnityEngine;

public static class IntExtensions
{
	public static char CharAtPlace(this int number, int place)
	{
		for (int i = 0; i < place; i++)
		{
			number /= 10;
		}
		number %= 10;

		return (char)(48 + number);
	}
}
