using MediaEngine.API;
using MediaEngine.Reports;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MediaEngine.Codecs.MetaDataMapping
{
	/// <summary>
	/// Each value read is removed from the dictionary, so ExtendedMetadata keeps only the fields
	/// not mapped here.
	/// </summary>
	public class ArriRaw_MetaDataMapping : MetaDataMappingBase
	{
		public override Clip MapMetaData(MediaEngineMetaData metaData, Clip clip)
		{
			if (metaData != null)
			{
				var additionalMetaData = metaData.additionalMetaData;

				// Map camera meta data
				clip.CameraMetaData.CameraName = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.CameraModel"));
				clip.CameraMetaData.CameraSerialNumber = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.CameraSerialNumber"));
				clip.CameraMetaData.FirmwareVersion = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.SupVersion"));
				clip.CameraMetaData.LensInformation = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.LensType"));
				clip.CameraMetaData.LensSerialNumber = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.LensSerialNumber"));
				clip.CameraMetaData.TimeCodeStart = MapParameter<string>(metaData.Timecode?.value);

				//// Map camera metadata
				clip.CameraMetaData.SensorFPS = MapParameter<double>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.SensorFPS"));
				clip.CameraMetaData.ShutterAngle = MapParameter<double>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.ShutterAngle"), Double.MinValue);
				clip.CameraMetaData.WhiteBalance = MapParameter<long>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.WhiteBalanceKelvin"));
				// ISO is read from the TempSensor field.
				clip.CameraMetaData.ISO = MapParameter<long>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.TempSensor"));
				clip.CameraMetaData.Tint = MapParameter<double>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.WhiteBalanceTintCc"), Double.MinValue);
				clip.CameraMetaData.Scene = MapParameter<long>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.SceneName"));
				clip.CameraMetaData.Take = MapParameter<long>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.TakeName"));

				// Assigned last so it holds only the keys left after the reads above.
				clip.ExtendedMetadata = additionalMetaData;
			}
			return clip;
		}
	}

	/// <summary>
	/// ProRes MOV from ARRI stores some values with prefixes or in scaled integer units. These are
	/// cleaned or rescaled before mapping.
	/// </summary>
	public class Arri_Mov_ProRes_MetaDataMapping : MetaDataMappingBase
	{
		public override Clip MapMetaData(MediaEngineMetaData metaData, Clip clip)
		{
			if (metaData != null)
			{
				var additionalMetaData = metaData.additionalMetaData;

				// Map camera meta data
				clip.CameraMetaData.CameraName = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.CameraModel"));
				clip.CameraMetaData.CameraSerialNumber = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.CameraSerialNumber"));

				// Remove camera name from sup version
				clip.CameraMetaData.FirmwareVersion = MapParameter<string>(null, null, () =>
				{
					// When the key is missing, ToString throws on null. MapParameter catches this
					// and yields an empty string.
					string value = GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.SupVersion").ToString();
					// CameraName must already be mapped, because the firmware string is stripped
					// of it. Example: "ModelX_1.2" becomes "1.2" when CameraName is "ModelX".
					if (!string.IsNullOrEmpty(clip.CameraMetaData.CameraName) && value.StartsWith(clip.CameraMetaData.CameraName))
					{
						value = value.Substring(clip.CameraMetaData.CameraName.Length).TrimStart('_').TrimStart(' ');
					}
					return value;
				});

				// LensSerialNumber is mapped before LensInformation, which relies on it to strip
				// the serial from the lens type.
				clip.CameraMetaData.LensSerialNumber = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.LensSerialNumber"));

				// Remove serial number from lens type
				clip.CameraMetaData.LensInformation = MapParameter<string>(null, null, () =>
				{
					string value = GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.LensType").ToString();
					if (!string.IsNullOrEmpty(clip.CameraMetaData.LensSerialNumber) && value.EndsWith(clip.CameraMetaData.LensSerialNumber))
					{
						value = value.Remove(value.IndexOf(clip.CameraMetaData.LensSerialNumber)).Trim();
					}
					return value;
				});

				clip.CameraMetaData.TimeCodeStart = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetaData, Resources.Constants.META_fftTimeCodeStart));

				// Map camera meta data
				clip.CameraMetaData.SensorFPS = MapParameter<double>(null, null, () => Convert.ToInt64(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.SensorFps")) / 1000.0);
				// Value is in tenths of a degree, truncated, so 1725 gives 172. Any conversion
				// failure falls back to Double.MinValue.
				clip.CameraMetaData.ShutterAngle = MapParameter<double>(null, Double.MinValue, () => Convert.ToInt64(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.ShutterAngle")) / 10);
				clip.CameraMetaData.WhiteBalance = MapParameter<long>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.WhiteBalanceKelvin"));
				clip.CameraMetaData.ISO = MapParameter<long>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.TempSensor"));
				clip.CameraMetaData.Tint = MapParameter<double>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.WhiteBalanceTintCc"), Double.MinValue);
				clip.CameraMetaData.Scene = MapParameter<long>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.SceneName"));
				clip.CameraMetaData.Take = MapParameter<long>(GetValueFromAdditionalMetaData(ref additionalMetaData, "com.arri.camera.TakeName"));

				clip.ExtendedMetadata = additionalMetaData;
			}
			return clip;
		}

		/// <summary>
		/// Detects this format by the presence of any of the listed ARRI keys. An empty or missing
		/// dictionary never matches.
		/// </summary>
		public override bool MatchesOnAdditionalMetadata(MediaEngineMetaData metaData)
		{
			return metaData?.additionalMetaData?.Count > 0 &&
				new string[] {
					"com.arri.camera.CameraModel",
					"com.arri.camera.CameraModel",
					"com.arri.camera.CameraSerialNumber",
					"com.arri.camera.SupVersion",
					"com.arri.camera.SensorFps",
					"com.arri.camera.ShutterAngle",
					"com.arri.camera.WhiteBalanceKelvin",
					"com.arri.camera.TempSensor",
					"com.arri.camera.WhiteBalanceTintCc",
					"com.arri.camera.LensType",
					"com.arri.camera.SceneName",
					"com.arri.camera.TakeName"
				}.Any(metaDataField => metaData.additionalMetaData.ContainsKey(metaDataField));
		}
	}

	public class BlackMagicRaw_MetaDataMapping : MetaDataMappingBase
	{
		public override Clip MapMetaData(MediaEngineMetaData metaData, Clip clip)
		{
			if (metaData != null)
			{
				var additionalMetaData = metaData.additionalMetaData;

				// Map camera meta data
				clip.CameraMetaData.CameraName = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetaData, "camera_type"));
				clip.CameraMetaData.CameraSerialNumber = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetaData, "camera_id"));
				clip.CameraMetaData.FirmwareVersion = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetaData, "firmware_version"));

				//// Map camera metadata
				clip.CameraMetaData.Scene = MapParameter<long>(GetValueFromAdditionalMetaData(ref additionalMetaData, "scene"));
				clip.CameraMetaData.Take = MapParameter<long>(GetValueFromAdditionalMetaData(ref additionalMetaData, "take"));

				clip.ExtendedMetadata = additionalMetaData;
			}
			return clip;
		}
	}

	/// <summary>
	/// Maps format-independent technical metadata. Conversion failures yield type defaults instead
	/// of throwing.
	/// </summary>
	public class MetaDataMappingBase
	{
		public virtual Clip MapMetaData(MediaEngineMetaData metaData, Clip clip)
		{
			if (metaData != null)
			{
				clip.Kind = MapParameter<string>(metaData.format);
				clip.Duration = MapParameter<long>(metaData.duration.value);

				// meta data source kbits, ours Kbytes
				clip.BitRate = MapParameter<long>(metaData.bitRate / 8);

				if (metaData.videoStreams != null && metaData.videoStreams.Count > 0)
				{
					clip.Codec = MapParameter<string>(metaData.videoStreams[0].codec);
					clip.HorizontalResolution = MapParameter<long>(metaData.videoStreams[0].width);
					clip.VerticalResolution = MapParameter<long>(metaData.videoStreams[0].height);
					// The ratio uses two decimals with a comma separator, e.g. 1.777 gives
					// "1,78:1".
					clip.AspectRatio = MapParameter<string>($"{metaData.videoStreams[0].sar.value.ToString("0.00").Replace('.', ',')}:1");
					clip.FPS = MapParameter<double>(metaData.videoStreams[0].frameRate.value);
					// Frame count is stream duration times frame rate, e.g. 10 s at 25 fps gives
					// 250.
					clip.FrameCount = MapParameter<long>(metaData.videoStreams[0].duration.value * metaData.videoStreams[0].frameRate.value);
				}

				if (metaData.audioStreams != null)
				{
					clip.AudioStreamCount = MapParameter<long>(metaData.audioStreams.Count);
				}
			}
			return clip;
		}

		public virtual bool MatchesOnAdditionalMetadata(MediaEngineMetaData metaData)
		{
			return false;
		}

		/// <summary>
		/// When func is given, it replaces obj and any exception inside it is caught too. On
		/// failure the result is defaultValue if given, otherwise "" for string, 0 for double and
		/// long, or default(T).
		/// </summary>
		protected T MapParameter<T>(object obj, object defaultValue = null, Func<T> func = null)
		{
			try
			{
				return (T)Convert.ChangeType(func != null ? func() : obj, typeof(T));
			}
			catch
			{
				if (defaultValue != null)
				{
					return (T)defaultValue;
				}
				
				if (typeof(T) == typeof(string))
				{
					object defaultString = string.Empty;
					return (T)Convert.ChangeType(defaultString, typeof(T));
				}

				if (typeof(T) == typeof(double))
				{
					object defaultNumber = 0;
					return (T)Convert.ChangeType(defaultNumber, typeof(T));
				}

				if (typeof(T) == typeof(long))
				{
					object defaultNumber = 0;
					return (T)Convert.ChangeType(defaultNumber, typeof(T));
				}

				return default(T);
			}
		}

		/// <summary>
		/// Reads and removes the key, returning null when it is absent. The removal is what leaves
		/// only unmapped fields in ExtendedMetadata.
		/// </summary>
		protected object GetValueFromAdditionalMetaData(ref Dictionary<string, object> metaData, string metaDataField)
		{
			object data;
			if(metaData.TryGetValue(metaDataField, out data))
				metaData.Remove(metaDataField);
			return data;
		}
	}
}
