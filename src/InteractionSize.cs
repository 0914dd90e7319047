/*
 * Sizes an interaction area by camera distance, producing a rectangle centred on the origin.
 */
using System;
using UnityEngine;


public class InteractionSize
{
    public readonly Vector2 MinSize;
    public readonly Vector2 MaxSize;
    public readonly float MinSizeCameraDistance;
    public readonly float MaxSizeCameraDistance;
    public InteractionSize(Vector2 minSize, Vector2 maxSize, float minDist, float maxDist)
    {
        MinSize = minSize;
        MaxSize = maxSize;
        MinSizeCameraDistance = minDist;
        MaxSizeCameraDistance = maxDist;
    }

    public Func<Rect> AreaProvider {
        get {
            // k is computed once per property read, while the camera distance is read on every
            // call of the returned function.
            float k = 1f/(MaxSizeCameraDistance - MinSizeCameraDistance);
            
            return () =>
            {
                // Nearer means larger: with distances 10 to 30, a distance of 20 gives the
                // midpoint size, 10 or less gives MaxSize and 30 or more gives MinSize.
                var s = (1 - Mathf.Clamp((ActionScreenCamera.S.Distance - MinSizeCameraDistance) * k, 0, 1)) * (MaxSize - MinSize) + MinSize;

				if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)
				{
					s *= UITools.PlatformScale(1);
                }
                else
                {
                    // In the editor the size is halved instead of platform-scaled.
                    s *= 0.5f;
				}
                return new Rect(-s.x * 0.5f, -s.y * 0.5f, s.x, s.y);
            };
        }
    }
}
