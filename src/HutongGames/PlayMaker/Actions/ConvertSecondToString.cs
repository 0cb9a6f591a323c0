/*
 * Provides a PlayMaker action that turns a seconds value into text, once on entry or on every
 * frame when everyFrame is set. With no format it uses the float's default ToString. With a format
 * it passes hours, minutes, whole seconds and milliseconds as arguments 0 to 3.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.String)]
	[Tooltip("Converts a Float value that stores time in seconds to a String value with optional format.")]
	public class ConvertSecondToString : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("The float variable to convert.")]
		public FsmFloat floatVariable;
		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("A string variable to store the converted value.")]
		public FsmString stringVariable;

		[Tooltip("Optional Format.")]
		public FsmString format;

		[Tooltip("Repeat every frame. Useful if the float variable is changing.")]
		public bool everyFrame;

		public override void Reset()
		{
			floatVariable = null;
			stringVariable = null;
			everyFrame = false;
			format = null;
		}

		public override void OnEnter()
		{
			DoConvertSecondToString();

			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoConvertSecondToString();
		}

		void DoConvertSecondToString()
		{
			if (format.IsNone || String.IsNullOrEmpty(format.Value))
			{
				stringVariable.Value = floatVariable.Value.ToString();
			}
			else
			{
                // The fraction is truncated to milliseconds and the whole seconds are split by 60;
                // e.g. 3725.5 gives hour 1, minute 2, second 5 and mill 500, so format
                // {0:00}:{1:00}:{2:00} yields 01:02:05.
                int second = Mathf.FloorToInt(floatVariable.Value);
                int mill = Mathf.FloorToInt((floatVariable.Value - second) * 1000);
                int minute = second / 60;
                second = second % 60;
                int hour = minute / 60;
                minute = minute % 60;
				stringVariable.Value = String.Format(format.Value, hour, minute, second, mill);
			}
		}
	}
}
