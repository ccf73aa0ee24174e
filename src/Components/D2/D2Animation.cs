/*
 * Plays keyframe animation on a D2Element by keeping one time-sorted key list per channel
 * (position, color, scale, alpha, rotation) and writing interpolated values into the element's
 * modifier properties. Update advances a shared clock scaled by Speed, then wraps or clamps it
 * against the latest key time. Apply then finds, for each non-empty channel, the pair of keys
 * around the clock and passes them to ApplyKeys, which writes to the channel's override element or
 * else to Target. Restart rewinds the clock and, when FirstKeyIsCurrentValue is on, snapshots the
 * element's present values so the first loop starts from them. Keys can be saved to XML and
 * rebuilt from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using System.Globalization;

namespace IndieEngine.Components.D2
{
	public class D2Animation
	{
		/// <summary>
		/// Multiplies the elapsed seconds in Update; the parameterless constructor sets it to 1.
		/// </summary>
		public float Speed { get; set; }
		/// <summary>
		/// Indexed by (int)KeyType; the constructor fills every slot with a list, and AddKey keeps
		/// each list sorted by time.
		/// </summary>
		private List<D2Key>[] keys = new List<D2Key>[(int)D2Key.KeyType.NumKeyTypes];
		/// <summary>
		/// Per-channel easing; a channel never set stays Linear, the enum's default value.
		/// </summary>
		private InterpolationType[] interpolationTypes = new InterpolationType[(int)D2Key.KeyType.NumKeyTypes];
		private int[] currentKeysIndices = new int[(int)D2Key.KeyType.NumKeyTypes];
		/// <summary>
		/// Animation clock in the same units as key times, already scaled by Speed.
		/// </summary>
		private float time;

		private bool isFinished;
		private bool forceFinished;

		private D2Element target;
		private bool isLooped;
		/// <summary>
		/// Largest key time across all channels; AddKey only raises it, while DeleteKeys recomputes
		/// it from the remaining keys.
		/// </summary>
		private float totalTime;

		public D2Element Target
		{
			get { return target; }
			set { target = value; }
		}

		/// <summary>
		/// A non-null entry sends that channel's writes, and its snapshot reads, to this element
		/// instead of Target.
		/// </summary>
		private D2Element[] targetOverrides = new D2Element[(int)D2Key.KeyType.NumKeyTypes];

		public D2Element[] TargetOverrides
		{
			get { return targetOverrides; }
		}

		public bool IsFinished
		{
			// After FinishNow this reports true, but Update still keeps applying values.
			get { return isFinished || forceFinished; }
		}

		public bool IsLooped
		{
			get { return isLooped; }
			set { isLooped = value; }
		}

		bool firstKeyIsCurrentValue;
		public bool FirstKeyIsCurrentValue
		{
			get { return firstKeyIsCurrentValue; }
			set { firstKeyIsCurrentValue = value; }
		}

		bool[] initialValuesSet = new bool[(int)D2Key.KeyType.NumKeyTypes];
		D2Key[] initialValues = new D2Key[(int)D2Key.KeyType.NumKeyTypes];
		/// <summary>
		/// Set true only by a Restart that takes snapshots, and cleared by the first wrap in
		/// Update; the snapshots are used only while it is true.
		/// </summary>
		bool isFirstLoop;

		public string Name { get; set; }

		public enum InterpolationType
		{
			Linear,
			SinusoidHalfPI,
			SinusoidPI,
		}

		public D2Animation()
		{
			for (int i = 0; i < keys.Length; i++)
			{
				keys[i] = new List<D2Key>();
			}
			Speed = 1;
		}
		/// <summary>
		/// Registers itself with the component under animationSetName before assigning the target.
		/// </summary>
		public D2Animation(D2Component uiComponent, string animationSetName, D2Element target)
			: this()
		{
			uiComponent.AddAnimationToSet(this, animationSetName);
			this.target = target;
		}

		/// <summary>
		/// Sets all channels at once; the overload below sets a single channel.
		/// </summary>
		public void SetInterpolationType(InterpolationType interpolationType)
		{
			for (int i = 0; i < interpolationTypes.Length; i++)
			{
				interpolationTypes[i] = interpolationType;
			}
		}
		public void SetInterpolationType(InterpolationType interpolationType, D2Key.KeyType keyType)
		{
			interpolationTypes[(int)keyType] = interpolationType;
		}

		/// <summary>
		/// A new key goes after any keys with an equal time, so keys at the same time keep their
		/// insertion order. For example, with times 0, 1 and 2, a second key at 1 is inserted at
		/// index 2.
		/// </summary>
		public void AddKey(D2Key key)
		{
			List<D2Key> keyList = keys[(int)key.type];
			int index;
			for (index = 0; index < keyList.Count; index++)
			{
				if (key.time < keyList[index].time)
					break;
			}
			keyList.Insert(index, key);
			totalTime = MathHelper.Max(totalTime, key.time);
		}

		public void Update(TimeSpan timeSpan)
		{
			time += timeSpan.TotalSecondsF() * Speed;
			// Example: totalTime 2, time 1.9, step 0.3 gives 2.2, which a looped animation wraps
			// to 0.2. Only one totalTime is subtracted, so a step longer than a whole loop is then
			// clamped to totalTime.
			if (time > totalTime)
			{
				if (IsLooped)
				{
					isFirstLoop = false;
					time -= totalTime;
					for (int index = 0; index < (int)D2Key.KeyType.NumKeyTypes; index++)
					{
						currentKeysIndices[index] = 0;
					}
				}
			}
			time = MathHelper.Min(time, totalTime); // for non-looped animations
			// The clamp above makes the clock land exactly on totalTime once a non-looped
			// animation passes its end.
			isFinished = time == totalTime && !IsLooped;
			Apply();
		}

		/// <summary>
		/// Snapshots the current values of each non-empty channel's target (its override, else
		/// Target) as a replacement first key, used until the first loop wraps.
		/// </summary>
		private void CopyInitialValues()
		{
			isFirstLoop = true;
			for (int channelIndex = 0; channelIndex < (int)D2Key.KeyType.NumKeyTypes; channelIndex++)
			{
				initialValuesSet[channelIndex] = false;
				if (keys[channelIndex].Count != 0)
				{
					// D2Key is a struct, so this is a copy: only its data is replaced, and it
					// keeps the first key's time and type.
					D2Key key = keys[channelIndex][0];
					// ApplyKeys writes the channel to its override when it has one, so the snapshot
					// reads from there too.
					D2Element source = targetOverrides[channelIndex] != null ? targetOverrides[channelIndex] : Target;
					// Alpha is snapshotted as A/255 (e.g. 255 becomes 1), while color components
					// stay raw 0–255 values, which ApplyKeys casts back to bytes.
					if (channelIndex == (int)D2Key.KeyType.Alpha)
						key.data = new Vector3(source.ColorModifier.A / 255.0f, 0, 0);
					if (channelIndex == (int)D2Key.KeyType.Scale)
						key.data = new Vector3(source.ScaleModifier, 0, 0);
					if (channelIndex == (int)D2Key.KeyType.Position)
						key.data = new Vector3(source.PositionModifier.X, source.PositionModifier.Y, 0);
					if (channelIndex == (int)D2Key.KeyType.Color)
					{
						key.data = new Vector3(source.ColorModifier.R, source.ColorModifier.G, source.ColorModifier.B);
					}
					if (channelIndex == (int)D2Key.KeyType.Rotation)
						key.data = new Vector3(source.RotationModifier, 0, 0);
					initialValues[channelIndex] = key;
					initialValuesSet[channelIndex] = true;
				}
			}
		}
		public void Restart()
		{
			// Cleared before CopyInitialValues can set it again, so without FirstKeyIsCurrentValue
			// no snapshot is used.
			isFirstLoop = false;
			time = 0;
			isFinished = false;
			forceFinished = false;
			for (int index = 0; index < (int)D2Key.KeyType.NumKeyTypes; index++)
			{
				currentKeysIndices[index] = 0;
			}
			if (FirstKeyIsCurrentValue)
				CopyInitialValues();
			// Writes the time-0 values at once, before the next Update.
			Apply();
		}

		private void Apply()
		{
			for (int channelIndex = 0; channelIndex < (int)D2Key.KeyType.NumKeyTypes; channelIndex++)
			{
				var list = keys[channelIndex];
				if (list.Count != 0)
				{
					int keyIndex = currentKeysIndices[channelIndex];
					// Advances while the next key's time has been reached, so keyIndex ends on the
					// last key at or before the clock. With duplicate times it lands on the later
					// duplicate, giving an instant jump and no zero-length segment.
					for (; keyIndex < list.Count - 1 && time >= list[keyIndex + 1].time; keyIndex++) { }

					//flatline last key
					if (keyIndex == list.Count - 1)
					{
						// Passing the same key twice with weight 0 holds its value; this also
						// covers channels with a single key.
						ApplyKeys(list, keyIndex, keyIndex, 0);
					}
					else
					{
						// Example: keys at 0, 1 and 3 with the clock at 2 give keyIndex 1 and
						// deltaTime (2-1)/(3-1) = 0.5.
						var deltaTime = (time - list[keyIndex].time) / (list[keyIndex + 1].time - list[keyIndex].time);
						var interpolationValue = 0f;
						if (interpolationTypes[channelIndex] == InterpolationType.Linear) interpolationValue = deltaTime;
						// Eases out: deltaTime 0.5 gives sin(π/4) ≈ 0.707.
						if (interpolationTypes[channelIndex] == InterpolationType.SinusoidHalfPI) interpolationValue = (float)Math.Sin(deltaTime * MathHelper.PiOver2);
						// Eases in and out: 0.25 gives ≈ 0.146, 0.5 gives 0.5 and 1 gives 1.
						if (interpolationTypes[channelIndex] == InterpolationType.SinusoidPI) interpolationValue = ((float)Math.Sin((deltaTime - 0.5f) * MathHelper.Pi) + 1) / 2f;
						ApplyKeys(list, keyIndex, keyIndex + 1, interpolationValue);
					}
				}
			}
		}

		private void ApplyKeys(List<D2Key> list, int firstKeyIndex, int secondKeyIndex, float interpolationValue)
		{
			D2Element targetElement = target;
			D2Key firstKey = list[firstKeyIndex];
			D2Key secondKey = list[secondKeyIndex];
			// The override is looked up by the key's type, which matches the channel index because
			// AddKey files each key by its type.
			D2Element targetOverride = TargetOverrides[(int)firstKey.type];
			if (targetOverride != null)
			{
				targetElement = targetOverride;
			}

			// Only the segment that starts at key 0 is redirected; the second key's value still
			// comes from the list.
			if (firstKeyIndex == 0 && isFirstLoop && initialValuesSet[(int)firstKey.type])
			{
				//animate from starting value after first loop
				firstKey = initialValues[(int)firstKey.type];
			}
			switch (firstKey.type)
			{
				case D2Key.KeyType.Alpha:
					{
						targetElement.ColorModifier =
							targetElement.ColorModifier.SetAlpha(
								MathHelper.Lerp(firstKey.data.X, secondKey.data.X, interpolationValue));
					} break;
				case D2Key.KeyType.Scale:
					{
						targetElement.ScaleModifier = MathHelper.Lerp(firstKey.data.X, secondKey.data.X, interpolationValue);
					} break;
				case D2Key.KeyType.Position:
					{
						// Only X and Y are used; Z is ignored.
						targetElement.PositionModifier = new Vector2
															(MathHelper.Lerp(firstKey.data.X, secondKey.data.X, interpolationValue),
															 MathHelper.Lerp(firstKey.data.Y, secondKey.data.Y, interpolationValue));
					} break;
				case D2Key.KeyType.Color:
					{
						// The casts truncate: halfway from 0 to 255 is 127.5, which becomes 127.
						// The element's current alpha is kept.
						targetElement.ColorModifier = new Color((byte)MathHelper.Lerp(firstKey.data.X, secondKey.data.X, interpolationValue),
																(byte)MathHelper.Lerp(firstKey.data.Y, secondKey.data.Y, interpolationValue),
																(byte)MathHelper.Lerp(firstKey.data.Z, secondKey.data.Z, interpolationValue),
																targetElement.ColorModifier.A);
					} break;
				case D2Key.KeyType.Rotation:
					{
						targetElement.RotationModifier = MathHelper.Lerp(firstKey.data.X, secondKey.data.X, interpolationValue);
					} break;
			}
		}


		/// <summary>
		/// Returns the first key in that channel whose time matches exactly (float equality);
		/// otherwise it returns a default key with found false.
		/// </summary>
		public D2Key FindKey(D2Key.KeyType keyType, float time, out bool found)
		{
			List<D2Key> sourceKeys = keys[(int)keyType];
			for (int i = 0; i < sourceKeys.Count; i++)
			{
				if (sourceKeys[i].time == time)
				{
					found = true;
					return sourceKeys[i];
				}
			}
			found = false;
			return new D2Key();
		}
		/// <summary>
		/// Overwrites every key in the channel with exactly the same time and adds nothing if none
		/// matches; order and totalTime stay valid because the time is unchanged.
		/// </summary>
		public void ReplaceKey(D2Key key)
		{
			List<D2Key> sourceKeys = keys[(int)key.type];
			for (int i = 0; i < sourceKeys.Count; i++)
			{
				if (sourceKeys[i].time == key.time)
				{
					sourceKeys[i] = key;
				}
			}
		}

		/// <summary>
		/// Removes keys at exactly this time from every channel and recomputes totalTime from the
		/// keys left, giving 0 if none remain.
		/// </summary>
		public void DeleteKeys(float time)
		{
			totalTime = 0;
			for (int channelIndex = 0; channelIndex < (int)D2Key.KeyType.NumKeyTypes; channelIndex++)
			{
				for (int i = 0; i < keys[channelIndex].Count; i++)
				{
					if (keys[channelIndex][i].time == time)
					{
						keys[channelIndex].RemoveAt(i);
						// Steps back so the element that shifted into slot i is checked too.
						i--;
					}
					else
						totalTime = MathHelper.Max(totalTime, keys[channelIndex][i].time);
				}
			}
		}

		/// <summary>
		/// Affects only IsFinished; Restart clears it.
		/// </summary>
		public void FinishNow()
		{
			forceFinished = true;
		}

		/// <summary>
		/// Target must be set, since its Name is read. Numbers use the invariant culture so
		/// LoadFromXMLElement can parse them under any locale. Only non-empty channels get a
		/// D2Track.
		/// </summary>
		public void SaveToXMLElement(XElement parent)
		{
			XElement myelem = new XElement("D2Animation");
			parent.Add(myelem);
			myelem.SetAttributeValue("name", Name != null ? Name : "");
			myelem.SetAttributeValue("targetName", Target.Name != null ? Target.Name : "");
			myelem.SetAttributeValue("firstKeyIsCurrentValue", FirstKeyIsCurrentValue.ToString());
			myelem.SetAttributeValue("isLooped", IsLooped.ToString());
			myelem.SetAttributeValue("Speed", Speed.ToString(CultureInfo.InvariantCulture.NumberFormat));

			for (int channelIndex = 0; channelIndex < (int)D2Key.KeyType.NumKeyTypes; channelIndex++)
			{
				if (keys[channelIndex].Count != 0)
				{
					XElement track = new XElement("D2Track");
					myelem.Add(track);
					// keyType is written first, which the loader needs because it reads a track's
					// attributes in order.
					track.SetAttributeValue("keyType", ((D2Key.KeyType)channelIndex).ToString());
					if (targetOverrides[channelIndex] != null)
					{
						track.SetAttributeValue("targetOverride", targetOverrides[channelIndex].Name);
					}
					track.SetAttributeValue("interpolationType", interpolationTypes[channelIndex].ToString());
					for (int keyIndex = 0; keyIndex < keys[channelIndex].Count; keyIndex++)
					{
						XElement keyElement = new XElement("D2Key");
						track.Add(keyElement);
						keyElement.SetAttributeValue("dataX", keys[channelIndex][keyIndex].data.X.ToString(CultureInfo.InvariantCulture.NumberFormat));
						keyElement.SetAttributeValue("dataY", keys[channelIndex][keyIndex].data.Y.ToString(CultureInfo.InvariantCulture.NumberFormat));
						keyElement.SetAttributeValue("dataZ", keys[channelIndex][keyIndex].data.Z.ToString(CultureInfo.InvariantCulture.NumberFormat));
						keyElement.SetAttributeValue("time", keys[channelIndex][keyIndex].time.ToString(CultureInfo.InvariantCulture.NumberFormat));
					}
				}
			}
		}
		/// <summary>
		/// Builds the animation with the parameterless constructor, so it is not added to any
		/// animation set. Element names are resolved through d2Component.Root.FindElement.
		/// </summary>
		public static D2Animation LoadFromXMLElement(XElement xElement, D2Component d2Component)
		{
			//<D2Animation name="A" targetName="root">
			//  <D2Track keyType="Alpha" interpolationType="Linear" targetOverride="root">
			//    <D2Key dataX="0" dataY="0" dataZ="0" time="0" />
			//    <D2Key dataX="0" dataY="0" dataZ="0" time="240" />
			//    <D2Key dataX="1" dataY="0" dataZ="0" time="240" />
			//    <D2Key dataX="0" dataY="0" dataZ="0" time="480" />
			//  </D2Track>
			//</D2Animation>
			//load
			D2Animation result = new D2Animation();
			foreach (XAttribute attrib in xElement.Attributes())
			{
				if (attrib.Name.ToString().Equals("name"))
				{
					result.Name = attrib.Value;
				}
				if (attrib.Name.ToString().Equals("targetName"))
				{
					result.Target = d2Component.Root.FindElement(attrib.Value);
				}
				if (attrib.Name.ToString().Equals("firstKeyIsCurrentValue"))
				{
					result.FirstKeyIsCurrentValue = bool.Parse(attrib.Value);
				}
				if (attrib.Name.ToString().Equals("isLooped"))
				{
					result.IsLooped = bool.Parse(attrib.Value);
				}
				if (attrib.Name.ToString().Equals("Speed"))
				{
					result.Speed = float.Parse(attrib.Value, CultureInfo.InvariantCulture.NumberFormat);
				}
			}
			foreach (XElement element in xElement.Elements())
			{
				if (element.Name.ToString().Equals("D2Track"))
				{
					// NumKeyTypes means no keyType has been read yet. interpolationType and
					// targetOverride use whatever type has been read so far, so keyType must come
					// before them; otherwise the index 5 is out of range for the per-channel
					// arrays and throws.
					D2Key.KeyType trackKeyType = D2Key.KeyType.NumKeyTypes;
					foreach (XAttribute attrib in element.Attributes())
					{
						if (attrib.Name.ToString().Equals("keyType"))
						{
							if (attrib.Value.Equals(D2Key.KeyType.Alpha.ToString()))
							{
								trackKeyType = D2Key.KeyType.Alpha;
							}
							if (attrib.Value.Equals(D2Key.KeyType.Color.ToString()))
							{
								trackKeyType = D2Key.KeyType.Color;
							}
							if (attrib.Value.Equals(D2Key.KeyType.Position.ToString()))
							{
								trackKeyType = D2Key.KeyType.Position;
							}
							if (attrib.Value.Equals(D2Key.KeyType.Scale.ToString()))
							{
								trackKeyType = D2Key.KeyType.Scale;
							}
							if (attrib.Value.Equals(D2Key.KeyType.Rotation.ToString()))
							{
								trackKeyType = D2Key.KeyType.Rotation;
							}
						}
						if (attrib.Name.ToString().Equals("interpolationType"))
						{
							if (attrib.Value.Equals(InterpolationType.Linear.ToString()))
							{
								result.SetInterpolationType(InterpolationType.Linear, trackKeyType);
							}
							if (attrib.Value.Equals(InterpolationType.SinusoidHalfPI.ToString()))
							{
								result.SetInterpolationType(InterpolationType.SinusoidHalfPI, trackKeyType);
							}
							if (attrib.Value.Equals(InterpolationType.SinusoidPI.ToString()))
							{
								result.SetInterpolationType(InterpolationType.SinusoidPI, trackKeyType);
							}
						}
						if (attrib.Name.ToString().Equals("targetOverride"))
						{
							result.TargetOverrides[(int)trackKeyType] = d2Component.Root.FindElement(attrib.Value);
						}
						// This attribute on a track sets the flag for the whole animation.
						if (attrib.Name.ToString().Equals("firstKeyIsCurrentValue"))
						{
							result.FirstKeyIsCurrentValue = bool.Parse(attrib.Value);
						}
					}
					// Every child element is read as a key whatever its name; an attribute that is
					// missing leaves that field at 0.
					foreach (XElement keyElement in element.Elements())
					{
						D2Key key = new D2Key();
						foreach (XAttribute attrib in keyElement.Attributes())
						{
							if (attrib.Name.ToString().Equals("dataX"))
							{
								key.data.X = float.Parse(attrib.Value, CultureInfo.InvariantCulture.NumberFormat);
							}
							if (attrib.Name.ToString().Equals("dataY"))
							{
								key.data.Y = float.Parse(attrib.Value, CultureInfo.InvariantCulture.NumberFormat);
							}
							if (attrib.Name.ToString().Equals("dataZ"))
							{
								key.data.Z = float.Parse(attrib.Value, CultureInfo.InvariantCulture.NumberFormat);
							}
							if (attrib.Name.ToString().Equals("time"))
							{
								key.time = float.Parse(attrib.Value, CultureInfo.InvariantCulture.NumberFormat);
							}
						}
						key.type = trackKeyType;
						// AddKey sorts the key into place and raises totalTime, so keys in the
						// file need not be in time order.
						result.AddKey(key);
					}
				}
			}
			return result;
		}
	}
}
