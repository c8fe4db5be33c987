/*
 * Builds textures on the CPU in three steps: Initialize creates a texture, passes then visit every
 * pixel, and Finalize uploads the result. Most passes compute a scalar for each pixel, such as
 * radial distance, horizontal position or Perlin noise. They hand that scalar, with the pixel's
 * current color, to a caller-supplied operation such as MulRGB or InvRGB, and the operation's
 * return replaces the pixel. Passes therefore stack, each reading what the previous one wrote.
 */
using UnityEngine;
using System;

public static class ProceduralTexGen
{
	/// <summary>
	/// Used as the operation argument of the passes below, receiving the pixel's current color and
	/// the pass's sample. The three-argument Color has alpha 1, so only r, g and b are scaled.
	/// </summary>
	public static Color MulRGB(Color color, float sample)
	{
		return color * (new Color(sample, sample, sample));
	}
	
	public static Color MulRGBA(Color color, float sample)
	{
		return color * (new Color(sample, sample, sample, sample));
	}

	public static Color MulA(Color color, float sample)
	{
		return color * (new Color(1, 1, 1, sample));
	}
	
	/// <summary>
	/// The added color has alpha 1, so the result's alpha rises by 1 rather than staying as it was.
	/// </summary>
	public static Color AddRGB(Color color, float sample)
	{
		return color + (new Color(sample, sample, sample));
	}
	
	public static Color AddRGBA(Color color, float sample)
	{
		return color + (new Color(sample, sample, sample, sample));
	}
	
	/// <summary>
	/// The Pass and Inv operations ignore the incoming color and write the sample or 1 minus it;
	/// their RGB forms set alpha to 1.
	/// </summary>
	public static Color PassRGB(Color color, float sample)
	{
		return new Color(sample, sample, sample);
	}

	public static Color PassRGBA(Color color, float sample)
	{
		return new Color(sample, sample, sample, sample);
	}
	
	public static Color PassA(Color color, float sample)
	{
		return new Color(color.r, color.g, color.b, sample);
	}
	
	public static Color InvRGB(Color color, float sample)
	{
		float sample2 = 1- sample;
		return new Color(sample2, sample2, sample2);
	}
	
	public static Color InvRGBA(Color color, float sample)
	{
		float sample2 = 1- sample;
		return new Color(sample2, sample2, sample2, sample2);
	}
	
	public static void InvertTexture(Texture2D texture)
	{
		for (int y = 0; y < texture.height; y++)
		{
			for (int x = 0; x < texture.width; x++)
			{
				Color color = texture.GetPixel(x, y);
				Color color2 = new Color(1 - color.r, 1 - color.g, 1 - color.b, 1 - color.a);
				texture.SetPixel(x, y, color2);
			}
		}
	}

	public static void Fill(Texture2D texture, Color color)
	{
		for (int y = 0; y < texture.height; y++)
		{
			for (int x = 0; x < texture.width; x++)
			{
				texture.SetPixel(x, y, color);
			}
		}
	}

	public static Texture2D Initialize(int width, int height)
	{
		// Mipmaps are enabled, so Apply in Finalize also rebuilds the smaller levels from the
		// pixels written here.
		return new Texture2D(width, height, TextureFormat.ARGB32, true);
	}

	public static void Finalize(Texture2D texture)
	{
		// Apply uploads every SetPixel change made by the passes; until it runs, the drawing is
		// not visible when rendering.
		texture.Apply();
	}

	public static void CircularGradient(Texture2D texture, Func<Color, float, Color> operation)
	{
		Vector2 center = new Vector2(0.5f * texture.width, 0.5f * texture.height);
		for (int y = 0; y < texture.height; y++)
		{
			for (int x = 0; x < texture.width; x++)
			{
				Vector2 point = new Vector2(x, y);
				// Distance is normalized by half the width; with width 100, pixel (75, 50) gives
				// 25/50 = 0.5, so the sample is 0.5. Corners exceed 1 and clamp to a sample of 0.
				float distance = Vector2.Distance(point, center) / (texture.width * 0.5f);
				distance = Mathf.Abs(1f - Mathf.Clamp(distance, 0f, 1f));
				texture.SetPixel(x, y, operation(texture.GetPixel(x, y), distance));
			}
		}
	}

	public static void CylindricalGradient(Texture2D texture, Func<Color, float, Color> operation)
	{
		Vector2 center = new Vector2(0.5f * texture.width, 0.5f * texture.height);
		for (int y = 0; y < texture.height; y++)
		{
			for (int x = 0; x < texture.width; x++)
			{
				Vector2 point = new Vector2(x, y);
				float distance = Mathf.Abs(point.x - center.x) / (texture.width * 0.5f);
				float solid = 1f;
				if(solid < 1f)
				{
					distance = Mathf.Max(distance - solid, 0) / (1 - solid);
					distance = Mathf.Abs(1f - Mathf.Clamp(distance, 0f, 1f));
				}	
				else
				{
					distance = 1f;
				}
				texture.SetPixel(x, y, operation(texture.GetPixel(x, y), distance));
			}
		}
	}
	
	public static void CylindricalShadowGradient(Texture2D texture, Func<Color, float, Color> operation, float solidDistance)
	{
		for (int y = 0; y < texture.height; y++)
		{
			for (int x = 0; x < texture.width; x++)			
			{
				Vector2 point = new Vector2(x, y);
				float distance = point.x / (texture.width);
				if(distance < solidDistance)
				{
					texture.SetPixel(x, y, operation(texture.GetPixel(x, y), 1));
				}
				else
				{
					// The pixel is overwritten without the operation. With width 100 and
					// solidDistance 0.5, x = 75 gives black scaled by 0.4 * 0.25 / 0.5 = 0.2, and
					// alpha is scaled as well, giving (0, 0, 0, 0.2).
					texture.SetPixel(x, y, Color.black * (0.4f)*(1f-distance)/(1f-solidDistance));
				}
			}
		}
	}

	public static void LinearGradient(Texture2D texture, Func<Color, float, Color> operation)
	{
		for(int y=0; y < texture.height; y++)
		{
			for(int x=0; x < texture.width; x++)
			{
				// Sample runs from 0 in the left column to (width - 1) / width in the right one,
				// never reaching 1.
				float Sample = x / (texture.width * 1f);
				texture.SetPixel(x, y, operation(texture.GetPixel(x, y), Sample));
			}
		}
	}

	public static void PerlinNoise(Texture2D texture, float scale, float originX, float originY, Func<Color, float, Color> operation)
	{
		for(float y=0; y < texture.height; y++)
		{
			for(float x=0; x < texture.width; x++)
			{
				// Scale sets how much of the noise field spans the texture; origin shifts which
				// part is sampled, so different origins give different patterns at the same size.
				float xSample = (originX+ (x / texture.width) * scale);
				float ySample = (originY+ (y / texture.height) * scale);
				float sample = Mathf.PerlinNoise(xSample, ySample);
				texture.SetPixel((int)x, (int)y, operation(texture.GetPixel((int)x, (int)y), sample));
			}
		}
	}
}
