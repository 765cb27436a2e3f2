using System;
using Moon;
using Moon.Animation;
using Moon.Core;
using Moon.Core.Collections;
using UnityEngine;

namespace Moon.Timeline
{
	public readonly record struct ClipInitArgs(ClipIndex Index, NodeIndex StartNode, NodeIndex StopNode, ClipDef Def, int RuntimeId);
}
