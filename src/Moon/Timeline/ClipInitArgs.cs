/*
 * Bundles what the pooled clip cache needs to reinitialise a clip.
 */
using System;
using Moon;
using UnityEngine;

namespace Moon.Timeline
{
	public readonly record struct ClipInitArgs(ClipIndex Index, NodeIndex StartNode, NodeIndex StopNode, ClipDef Def, int RuntimeId);
}
