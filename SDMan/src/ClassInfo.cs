/*
 * Describes one Windows device setup class, chosen by index, through Config Manager and SetupAPI
 * calls. CM_Enumerate_Classes turns the index into a class GUID. Two SetupDi calls fill the
 * caller's builders with the class name and description. A set of present devices then tells
 * whether the class has any device. A caller can step ClassIndex up from 0 until a nonzero code
 * comes back.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DevClasses
{
	/// <summary>
	/// Классы устройств: имя, описание и есть ли присутствующие устройства
	/// </summary>
	public class ClassInfo
	{
		private const int DIGCF_PRESENT = 0x00000002;
		private const int MAX_DEV_LEN = 1000;
		private const int CR_SUCCESS = 0;

		/// <summary>
		/// It is declared as a class, so passing it to SetupDiEnumDeviceInfo hands the native side
		/// a pointer to the structure. cbSize must hold its marshalled size before that call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class SP_DEVINFO_DATA
		{
			public Int32 cbSize;
			public Guid ClassGuid;
			public Int32 DevInst;
			public UInt64 Reserved;
		};

		[DllImport("cfgmgr32.dll")]
		private static extern UInt32 CM_Enumerate_Classes(
		   UInt32 ClassIndex,
		   ref Guid ClassGuid,
		   UInt32 Flags);

		[DllImport("setupapi.dll")]
		private static extern bool SetupDiClassNameFromGuidA(
		   ref Guid ClassGuid,
		   StringBuilder ClassName,
		   UInt32 ClassNameSize,
		   ref UInt32 RequiredSize);

		[DllImport("setupapi.dll")]
		private static extern bool SetupDiGetClassDescriptionA(
		   ref Guid ClassGuid,
		   StringBuilder ClassDescription,
		   UInt32 ClassDescriptionSize,
		   ref UInt32 RequiredSize);

		[DllImport("setupapi.dll")]
		private static extern IntPtr SetupDiGetClassDevsA(
		   ref Guid ClassGuid,
		   UInt32 Enumerator,
		   IntPtr hwndParent,
		   UInt32 Flags);

		[DllImport("setupapi.dll")]
		private static extern bool SetupDiEnumDeviceInfo(
		   IntPtr DeviceInfoSet,
		   UInt32 MemberIndex,
		   SP_DEVINFO_DATA DeviceInfoData);

		[DllImport("setupapi.dll")]
		private static extern bool SetupDiDestroyDeviceInfoList(
		   IntPtr DeviceInfoSet);

		//
		// Summary:
		//     Сведения о классе с индексом ClassIndex
		//
		// Returns:
		//     код CM_Enumerate_Classes (37 - классов с таким индексом нет); при 0:
		//     ClassName - имя класса, ClassDesc - описание,
		//     flag - в классе есть хотя бы одно присутствующее устройство
		static public int EnumerateClasses(UInt32 ClassIndex, StringBuilder ClassName,
			StringBuilder ClassDesc, ref bool flag)
		{
			Guid ClassGuid = Guid.Empty;
			UInt32 RequiredSize = 0;
			SP_DEVINFO_DATA DeviceInfoData = new SP_DEVINFO_DATA();
			IntPtr DeviceInfoSet;

			// The outputs are reset first, so an early return leaves empty strings and a false
			// flag rather than the previous class's values.
			ClassName.Length = 0;
			ClassDesc.Length = 0;
			flag = false;
			UInt32 result = CM_Enumerate_Classes(ClassIndex, ref ClassGuid, 0);
			if (result != CR_SUCCESS)
			{
				return (int)result;
			}
			// The buffer must hold at least MAX_DEV_LEN characters, because that size is what the
			// native call is told it may write. The return values of both SetupDi calls are not
			// checked.
			ClassName.EnsureCapacity(MAX_DEV_LEN);
			SetupDiClassNameFromGuidA(ref ClassGuid, ClassName, MAX_DEV_LEN, ref RequiredSize);
			ClassDesc.EnsureCapacity(MAX_DEV_LEN);
			SetupDiGetClassDescriptionA(ref ClassGuid, ClassDesc, MAX_DEV_LEN, ref RequiredSize);

			// Есть ли в классе присутствующее устройство с индексом 0
			DeviceInfoSet = SetupDiGetClassDevsA(ref ClassGuid, 0, IntPtr.Zero, DIGCF_PRESENT);
			// A failed SetupDiGetClassDevs returns INVALID_HANDLE_VALUE, which is -1. ToInt64
			// makes the comparison work for both 32-bit and 64-bit pointers.
			if (DeviceInfoSet.ToInt64() != -1)
			{
				DeviceInfoData.cbSize = Marshal.SizeOf(typeof(SP_DEVINFO_DATA));
				// Asking for member 0 succeeds only if the set of present devices is non-empty, so
				// flag means "at least one device present".
				flag = SetupDiEnumDeviceInfo(DeviceInfoSet, 0, DeviceInfoData);
				// The list is destroyed only on the branch where it was created.
				SetupDiDestroyDeviceInfoList(DeviceInfoSet);
			}
			// Returns success even if the name or description could not be read.
			return CR_SUCCESS;
		}
	}
}
