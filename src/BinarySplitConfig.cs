/*
 * Unity component that holds a single inspector flag, spit_binary, which is off by default.
 */
using System;
using UnityEngine;

[Serializable]
public class BinarySplitConfig : MonoBehaviour
{
	public BinarySplitConfig ()
	{
	}

	public bool spit_binary = false;
}
