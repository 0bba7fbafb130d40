/*
 * Holds display, audio, language and camera-shake options in two static copies. current holds the
 * applied values and temporary holds a separate editable copy. hasResolutionChanged compares the
 * screen fields of the two. Initialize must run before any static member is used, because it
 * creates both copies and fills resolutions with the screen's available sizes. SetNewSettings
 * replaces both with fresh copies of the given object, so later edits to that object do not reach
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Settings
{
    public static Settings current { get; private set; }
    public static Settings temporary { get; private set; }
    public static Resolution[] resolutions { get; private set; }

    /// <summary>
    /// Compares only width, height and fullscreen; volume, language or shake changes do not count.
    /// </summary>
    public static bool hasResolutionChanged => (temporary.screenHeight != current.screenHeight || temporary.screenWidth != current.screenWidth 
                                               || temporary.fullScreen != current.fullScreen);

    public int screenWidth;
    public int screenHeight;
    public bool fullScreen;
    public float volumeMaster;
    public float volumeMusic;
    public float volumeSFX;
    public int languageIndex;
    public bool cameraShake;

    public Settings()
    {
        // Defaults take the screen's current resolution, full screen, and full volume on every
        // channel.
        screenWidth = Screen.currentResolution.width;
        screenHeight = Screen.currentResolution.height;
        fullScreen = true;
        volumeMaster = 1f;
        volumeMusic = 1f;
        volumeSFX = 1f;
        languageIndex = 0;
        cameraShake = true;
    }

    public Settings(Settings settings)
    {
        screenWidth = settings.screenWidth;
        screenHeight = settings.screenHeight;
        fullScreen = settings.fullScreen;
        volumeMaster = settings.volumeMaster;
        volumeMusic = settings.volumeMusic;
        volumeSFX = settings.volumeSFX;
        languageIndex = settings.languageIndex;
        cameraShake = settings.cameraShake;
    }

    public enum VolumeType
    {
        MasterVolume,
        MusicVolume,
        SFXVolume,
    }

    public static void Initialize()
    {
        current = new Settings();
        temporary = new Settings(current);

        List<Resolution> resolutionsList = new List<Resolution>();

        foreach (Resolution resolution in Screen.resolutions)
        {
            // Screen.resolutions can list one size several times, for example at different refresh
            // rates. Only the first entry of each width and height is kept, so resolutions is
            // unique by size.
            if (resolutionsList.Any(r => r.width == resolution.width && r.height == resolution.height).Equals(false))
                resolutionsList.Add(resolution);
        }

        resolutions = resolutionsList.ToArray();
    }

    public static void SetNewSettings(Settings settings)
    {
        current = new Settings(settings);
        temporary = new Settings(current);
    }

    public static bool TryGetResolutionIndex(Settings settings, out int index)
    {
        return TryGetResolutionIndex(settings.screenWidth, settings.screenHeight, out index);
    }

    /// <summary>
    /// Matches on width and height only. When nothing matches it returns false with index left at
    /// 0, so check the result before using index.
    /// </summary>
    public static bool TryGetResolutionIndex(int width, int height, out int index)
    {
        index = 0;

        for (int i = 0; i < resolutions.Length; i++)
        {
            if (width == resolutions[i].width && height == resolutions[i].height)
            {
                index = i;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A VolumeType outside the three named values changes nothing.
    /// </summary>
    public void SetVolume(VolumeType volumeType, float value)
    {
        switch (volumeType)
        {
            case VolumeType.MasterVolume:
                volumeMaster = value;
                break;
            case VolumeType.MusicVolume:
                volumeMusic = value;
                break;
            case VolumeType.SFXVolume:
                volumeSFX = value;
                break;
            default:
                break;
        }
    }
}
