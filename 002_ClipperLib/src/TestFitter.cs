/*
 * Empty VerticalLayoutGroup subclass that behaves exactly like its base layout group.
 */
using UnityEngine;
using UnityEngine.UI;


public class TestFitter : VerticalLayoutGroup
{

}
