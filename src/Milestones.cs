/*
 * Lists three landmark scenes by absolute x position; GameScenes registers one scene per entry
 * under its SceneName.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The landmarks along the loop, at absolute x positions.
/// </summary>
public static class Milestones
{
    /// <summary>
    /// Bounds take a centre and a full size, so the flag spans x 975 to 1025, and likewise 50 units
    /// around 5000 and 50000.
    /// </summary>
    public static readonly List<MilestoneDef> List = new List<MilestoneDef>
    {
        new MilestoneDef { SceneName = "MilestoneFlag", Bounds = new Bounds(new Vector3(1000f, 0f, 0f), new Vector3(50f, 50f, 1f)) },
        new MilestoneDef { SceneName = "MilestoneRover", Bounds = new Bounds(new Vector3(5000f, 0f, 0f), new Vector3(50f, 50f, 1f)) },
        new MilestoneDef { SceneName = "MilestoneBase", Bounds = new Bounds(new Vector3(50000f, 0f, 0f), new Vector3(50f, 50f, 1f)) }
    };
}
