/*
 * Sorts the device into an asset-size tier by screen width once, at construction, and derives from
 * that tier the scale values, resolution ratios and feature flags that the getters return.
 * ComputeMeshSize compares Screen.width with the reference widths. Most other Compute methods then
 * switch on mMeshSize, and ComputeMeshToImageScaleFactor divides two earlier results, so the order
 * of calls in the constructor matters. Nothing is recomputed afterwards, so a later change of
 * screen size does not reach any getter.
 */
using UnityEngine;
using DRASANEX;

namespace DRASANEX.ObnerixApp
{
	public class RuntimeFeatureSet : SimpleSingletonFromEA<RuntimeFeatureSet> {
		/// <summary>
		/// The tiers are ordered by size, and sizeInvalid is the value CustomDeviceImageSize
		/// returns when no per-device override applies.
		/// </summary>
		public enum eAssetSize {
			sizeInvalid = -1,
			size100 = 0,
			size150 = 1,
			size170 = 2,
			size200 = 3,
			size400 = 4
		};
		public enum ePerformanceCategory {
			ePerf100 = 0,
			ePerf75 = 1,
			ePerf50 = 2,
			ePerf25 = 3
		};
		/// <summary>
		/// Count follows the real features and equals their number, 2; IsFeatureSupported treats
		/// Count and any unlisted value as unsupported.
		/// </summary>
		public enum eRuntimeFeatureSet {
			pitchFeature = 0,
			particles,

			Count
		};


		/// <summary>
		/// ComputeMeshSize must run first because most later steps switch on mMeshSize. mImageSize
		/// must be set before mImageSizeValue, and both size values must exist before
		/// ComputeMeshToImageScaleFactor divides them, or that division would read an unset 0.
		/// </summary>
		public RuntimeFeatureSet(){
			mMeshSize = ComputeMeshSize();
			mIsPitchFeatureSupported = ComputeIsPitchSupported();
			mIsParticlesSupported = ComputeIsParticlesSupported();
			mMeshSizeValue = ComputeMeshSizeValue();
			mMatrixSizeValue = ComputeMatrixSizeValue();
			mImageSize = ComputeImageSize();
			mImageSizeValue = ComputeImageSizeValue();
			mFeatureSetResolutionFactor = ComputeFeatureSetResolutionFactor ();
			mDeviceWidthResolutionFactor = ComputeDeviceWidthResolutionFactor();
			mDeviceHeightResolutionFactor = ComputeDeviceHeightResolutionFactor();
			mDeviceWidthResolutionFactorAccordingToMeshSize = ComputeDeviceWidthResolutionFactorAccordingToMeshSize();
			mDeviceHeightResolutionFactorAccordingToMeshSize = ComputeDeviceHeightResolutionFactorAccordingToMeshSize();
			mMeshToImageScaleFactor = ComputeMeshToImageScaleFactor ();
		}

		bool mIsPitchFeatureSupported;
		bool mIsParticlesSupported;
		/// <summary>
		/// Returns the flag cached at construction, so pitchFeature is false in every case, because
		/// ComputeIsPitchSupported returns false.
		/// </summary>
		public bool IsFeatureSupported(eRuntimeFeatureSet featureToCheck){
			bool isSupported = false;
			switch (featureToCheck) {
			case eRuntimeFeatureSet.pitchFeature:
				isSupported = mIsPitchFeatureSupported;
				break;
			case eRuntimeFeatureSet.particles:
				isSupported = mIsParticlesSupported;
				break;
			}
			return isSupported;
		}

		eAssetSize mMeshSize;
		float mMeshSizeValue;
		public eAssetSize GetMeshSize(){
			return mMeshSize;
		}
		public float GetMeshSizeValue(){
			return mMeshSizeValue;
		}
		eAssetSize mImageSize;
		float mImageSizeValue;
		public eAssetSize GetImageSize(){
			return mImageSize;
		}
		public float GetImageSizeValue(){
			return mImageSizeValue;
		}
		float mMatrixSizeValue;
		public float GetMatrixSizeValue(){
			return mMatrixSizeValue;
		}
		float mFeatureSetResolutionFactor;

		public float GetFeatureSetResolutionFactor(){
			return mFeatureSetResolutionFactor;
		}
		float mMeshToImageScaleFactor;
		public float GetMeshToImageScaleFactor(){
			return mMeshToImageScaleFactor;
		}
		public bool KeepAssetsLoaded(){
			return false;
		}
		float mDeviceWidthResolutionFactor;
		float mDeviceHeightResolutionFactor;
		public float GetDeviceWidthResolutionFactor(){
			return mDeviceWidthResolutionFactor;
		}

		public float GetDeviceHeightResolutionFactor(){
			return mDeviceHeightResolutionFactor;
		}
		float mDeviceWidthResolutionFactorAccordingToMeshSize;
		float mDeviceHeightResolutionFactorAccordingToMeshSize;
		public float GetDeviceWidthResolutionFactorAccordingToMeshSize(){
			return mDeviceWidthResolutionFactorAccordingToMeshSize;
		}
		public float GetDeviceHeightResolutionFactorAccordingToMeshSize(){
			return mDeviceHeightResolutionFactorAccordingToMeshSize;
		}

		/// <summary>
		/// Reference resolutions per tier, with mX as width and mY as height. The widths are the
		/// thresholds that ComputeMeshSize tests, and both components serve as divisors for the
		/// resolution factors.
		/// </summary>
		readonly DRASANEX.ObnerixCommon.ObnerixUtils.Coord2i size100ref = new DRASANEX.ObnerixCommon.ObnerixUtils.Coord2i(320, 480);
		readonly DRASANEX.ObnerixCommon.ObnerixUtils.Coord2i size150ref = new DRASANEX.ObnerixCommon.ObnerixUtils.Coord2i(480, 720);
		readonly DRASANEX.ObnerixCommon.ObnerixUtils.Coord2i size170ref = new DRASANEX.ObnerixCommon.ObnerixUtils.Coord2i(540, 816);
		readonly DRASANEX.ObnerixCommon.ObnerixUtils.Coord2i size200ref = new DRASANEX.ObnerixCommon.ObnerixUtils.Coord2i(640, 960);
		readonly DRASANEX.ObnerixCommon.ObnerixUtils.Coord2i size400ref = new DRASANEX.ObnerixCommon.ObnerixUtils.Coord2i(1200, 1920); // We will never really go that high, but if we do, this will be key (for portrait)

		/// <summary>
		/// Maps the mesh tier to its numeric multiple; for example size170 gives 1.7, while
		/// sizeInvalid or any unlisted value falls through to 1.0.
		/// </summary>
		private float ComputeMeshSizeValue(){
			float value;
			switch(mMeshSize){
			case eAssetSize.size400:
				value = 4.0f;
				break;
			case eAssetSize.size200:
				value = 2.0f;
				break;
			case eAssetSize.size170:
				value = 1.7f;
				break;
			case eAssetSize.size150:
				value = 1.5f;
				break;
			case eAssetSize.size100:
			default:
				value = 1.0f;
				break;
			}
			return value;
		}
		/// <summary>
		/// Unlike the mesh mapping, size170 shares 1.5 with size150 here, so an image tier of 170
		/// never yields 1.7.
		/// </summary>
		private float ComputeImageSizeValue(){
			float value;
			switch(mImageSize){
			case eAssetSize.size400:
				value = 4.0f;
				break;
			case eAssetSize.size200:
				value = 2.0f;
				break;
			case eAssetSize.size150:
			case eAssetSize.size170:
				value = 1.5f;
				break;
			case eAssetSize.size100:
			default:
				value = 1.0f;
				break;
			}
			return value;
		}

		/// <summary>
		/// Gives the same mapping from mMeshSize as ComputeMeshSizeValue, so both getters return
		/// equal values.
		/// </summary>
		private float ComputeMatrixSizeValue(){
			float value;
			switch(mMeshSize){
			case eAssetSize.size400:
				value = 4.0f;
				break;
			case eAssetSize.size200:
				value = 2.0f;
				break;
			case eAssetSize.size170:
				value = 1.7f;
				break;
			case eAssetSize.size150:
				value = 1.5f;
				break;
			case eAssetSize.size100:
			default:
				value = 1.0f;
				break;
			}
			return value;
		}

		/// <summary>
		/// Tests from the largest reference width down and returns the first tier the screen width
		/// reaches. For example, 720 px fails 1200 but passes 640 and gives size200, while 600 px
		/// gives size170. Height plays no part in choosing the tier.
		/// </summary>
		private eAssetSize ComputeMeshSize(){
			int screenWidth = Screen.width;
			if(screenWidth >= size400ref.mX){
				return eAssetSize.size400;
			}
			if(screenWidth >= size200ref.mX){
				return eAssetSize.size200;
			}
			if(screenWidth >= size170ref.mX){
				return eAssetSize.size170;
			}
			if(screenWidth >= size150ref.mX){
				return eAssetSize.size150;
			}
			return eAssetSize.size100;
		}

		/// <summary>
		/// Returns sizeInvalid unless the device name matches one of the listed strings; in that
		/// case ComputeImageSize falls back to its mapping from the mesh tier.
		/// </summary>
		private eAssetSize CustomDeviceImageSize(){
			eAssetSize size = eAssetSize.sizeInvalid;
			string device = string.Empty;
			if(device == "PC36100" || device == "LT15a" || device == "HTC Desire" || device == "A855"){
				size = eAssetSize.size100;
			}else if(device == "Example2") {
				size = eAssetSize.size150;
			}else if(device == "Example3") {
				size = eAssetSize.size200;
			}
			return size;
		}

		private eAssetSize ComputeImageSize(){
			// Specify devices requiring a lower image size than automatic GameModeDimensions. For example HTC Hero
			eAssetSize imageSize = CustomDeviceImageSize();
			// The fallback keeps images one step below the largest meshes: size400 meshes use
			// size200 images and size170 meshes use size150, while the other tiers map to
			// themselves.
			if(imageSize == eAssetSize.sizeInvalid){
				switch(mMeshSize){
				case eAssetSize.size400:
					imageSize = eAssetSize.size200;
					break;
				case eAssetSize.size200:
					imageSize = eAssetSize.size200;
					break;
				case eAssetSize.size150:
					imageSize = eAssetSize.size150;
					break;
				case eAssetSize.size170:
					imageSize = eAssetSize.size150;
					break;
				case eAssetSize.size100:
				default:
					imageSize = eAssetSize.size100;
					break;
				}
			}
			return imageSize;
		}


		/// <summary>
		/// Only size400 and size200 change the factor; size150 and size170 fall into default and
		/// give 1.0, as size100 does.
		/// </summary>
		private float ComputeFeatureSetResolutionFactor(){
			float resolutionFactor = 1.0f;
			switch(mMeshSize)
			{
			case eAssetSize.size400:
				resolutionFactor = 4.0f;
				break;
			case eAssetSize.size200:
				resolutionFactor = 2.0f;
				break;
			case eAssetSize.size100:
			default:
				resolutionFactor = 1.0f;
				break;
			}
			return resolutionFactor;
		}


		/// <summary>
		/// Screen width relative to the 320 px base. The float cast keeps the fraction, so 720
		/// gives 2.25 rather than the integer result 2.
		/// </summary>
		private float ComputeDeviceWidthResolutionFactor(){
			int screenWidth = Screen.width;
			return (float)screenWidth/size100ref.mX;
		}
		
		/// <summary>
		/// The same ratio for height against the 480 px base; for example, 1280 gives about 2.667.
		/// </summary>
		private float ComputeDeviceHeightResolutionFactor(){
			int screenHeight = Screen.height;
			return (float)screenHeight/size100ref.mY;
		}
		

		
		/// <summary>
		/// Divides by the reference width of the current tier instead of the base. Because the tier
		/// was chosen by width, the result is at least 1 except on screens narrower than 320 px;
		/// for example, 720 / 640 = 1.125.
		/// </summary>
		private float ComputeDeviceWidthResolutionFactorAccordingToMeshSize(){		
			int screenWidth = Screen.width;
			int refScreenWidth = size100ref.mX;
			switch(mMeshSize){
			case eAssetSize.size150:
				refScreenWidth = size150ref.mX;
				break;
			case eAssetSize.size170:
				refScreenWidth = size170ref.mX;
				break;
			case eAssetSize.size200:
				refScreenWidth = size200ref.mX;
				break;
			case eAssetSize.size400:
				refScreenWidth = size400ref.mX;
				break;
			case eAssetSize.size100:
			default:
				refScreenWidth = size100ref.mX;
				break;
			}
			return (float)screenWidth/refScreenWidth;
		}
		
		/// <summary>
		/// Uses the tier's reference height even though the tier came from width alone, so the tier
		/// choice puts no bound on this ratio. A screen 1280 high on a size200 device gives 1280 /
		/// 960 ≈ 1.333.
		/// </summary>
		private float ComputeDeviceHeightResolutionFactorAccordingToMeshSize(){
			int screenHeight = Screen.height;
			int refScreenHeight = size100ref.mY;
			switch(mMeshSize){
			case eAssetSize.size150:
				refScreenHeight = size150ref.mY;
				break;
			case eAssetSize.size170:
				refScreenHeight = size170ref.mY;
				break;
			case eAssetSize.size200:
				refScreenHeight = size200ref.mY;
				break;
			case eAssetSize.size400:
				refScreenHeight = size400ref.mY;
				break;
			case eAssetSize.size100:
			default:
				refScreenHeight = size100ref.mY;

				break;
			}
			return (float)screenHeight/refScreenHeight;
		}
		
		/// <summary>
		/// Ratio of the mesh multiple to the image multiple: about 1.133 for size170 (1.7 / 1.5)
		/// and 2.0 for size400 (4.0 / 2.0). It is 1 when both values are equal.
		/// </summary>
		private float ComputeMeshToImageScaleFactor(){
			return mMeshSizeValue / mImageSizeValue;
		}
	
		/// <summary>
		/// Only size170 and size200 meshes rate ePerf100. size400 has no case of its own and lands
		/// in default, together with size100 and size150, as ePerf25.
		/// </summary>
		ePerformanceCategory ComputePerformanceCategory(){
			switch(mMeshSize){
			case eAssetSize.size170:
			case eAssetSize.size200:
				return ePerformanceCategory.ePerf100;
			case eAssetSize.size100:
			case eAssetSize.size150:
			default:
				return ePerformanceCategory.ePerf25;
			}
		}


		bool ComputeIsPitchSupported(){
			return false;
		}

		/// <summary>
		/// Particles are on for ePerf100 and ePerf75, so under the current category mapping only
		/// the size170 and size200 mesh tiers get them.
		/// </summary>
		bool ComputeIsParticlesSupported(){
			bool isSupported = false;
			switch (ComputePerformanceCategory ()) {
			case ePerformanceCategory.ePerf100:
			case ePerformanceCategory.ePerf75:
				isSupported = true;
				break;
			case ePerformanceCategory.ePerf25:
			case ePerformanceCategory.ePerf50:
				isSupported = false;
				break;
			}
			return isSupported;
		}

	}
}
