/*
 * Group permissions are bit flags from 0x1 to 0x100, so one value can grant several actions. The
 * other enums give member role, origin and group type.
 */
using System;

namespace IxveZa
{
	[Flags]
	public enum GroupPermissions
	{
		Create = 0x1,
		Edit = 0x2,
		Delete = 0x4,
		AddMember = 0x8,
		RemoveMember = 0x10,
		AddOwner = 0x20,
		RemoveOwner = 0x40,
		Join = 0x80,
		Leave = 0x100
	}

	public enum ClGroupMemberType
	{
		Regular = 0,
		Owner = 1
	}

	public enum ClGroupOrigin
	{
		Quavotix = 0,
		Slack = 1
	}

	public enum ClGroupType
	{
		Global = 0,
		Private = 1,
		AdHoc = 2,
		Everyone = 3
	}
}
