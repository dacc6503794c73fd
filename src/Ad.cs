/*
 * Defines a flag set for aligning GUI text inside its box, and modes for how a GUI element keeps
 * its size.
 */
using System;
using UnityEngine;

[Flags]
public enum GuiTextAlignments {
  None = 0x00,

  Left = 0x01,
  Right = 0x02,

  HorizontalCenter = 0x04,

  Top = 0x08,
  Bottom = 0x10,

  VerticalCenter = 0x20,

  Middle = HorizontalCenter | VerticalCenter,
}

public enum GuiElementResizeMode {
  Fixed,
  KeepWidth,
  KeepHeight,
}
