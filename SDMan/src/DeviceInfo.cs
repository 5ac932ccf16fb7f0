using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DevInfo
{
	/// <summary>
	/// Присутствующие в системе устройства заданного класса
	/// </summary>
	public class DeviceInfo
	{
		private const int DIGCF_PRESENT = 0x00000002;
		private const int MAX_DEV_LEN = 1000;
		private const int SPDRP_FRIENDLYNAME = 12;
		private const int SPDRP_DEVICEDESC = 0;

		[StructLayout(LayoutKind.Sequential)]
		private class SP_DEVINFO_DATA
		{
			public Int32 cbSize;
			//Guid устройства
			public Guid ClassGuid;
			//Хендл устройства в PnP device tree
			public Int32 DevInst;
			public UInt64 Reserved;
		};

		[DllImport("setupapi.dll")]
		private static extern bool SetupDiClassGuidsFromNameA(
			   string ClassN,
			   ref Guid guids,
			   UInt32 ClassNameSize,
			   ref UInt32 ReqSize);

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
		private static extern bool SetupDiGetDeviceRegistryPropertyA(
		   IntPtr DeviceInfoSet,
		   SP_DEVINFO_DATA DeviceInfoData,
		   UInt32 Property,
		   IntPtr PropertyRegDataType,
		   StringBuilder PropertyBuffer,
		   UInt32 PropertyBufferSize,
		   IntPtr RequiredSize);

		[DllImport("setupapi.dll")]
		private static extern bool SetupDiDestroyDeviceInfoList(
		   IntPtr DeviceInfoSet);

		//
		// Summary:
		//     Возвращает имя устройства с индексом DeviceIndex среди присутствующих устройств класса
		//
		// Returns:
		//     0 - DeviceName = friendly name (иначе описание устройства),
		//     -1 - устройства с таким индексом нет, -2 - некорректное имя класса,
		//     -3 - имя устройства не прочитано
		static public int EnumerateDevices(UInt32 DeviceIndex, string ClassName, StringBuilder DeviceName)
		{
			Guid[] guids = new Guid[1];
			UInt32 NumberOfGuids = 0;
			SP_DEVINFO_DATA DeviceInfoData = new SP_DEVINFO_DATA();
			IntPtr DeviceInfoSet;
			bool flag;

			DeviceName.Length = 0;
			//Определить GUID класса
			flag = SetupDiClassGuidsFromNameA(ClassName,
			   ref guids[0],
			   NumberOfGuids,
			   ref NumberOfGuids);
			//Если нет GUIDs - некорректное имя класса
			if (NumberOfGuids == 0)
			{
				return -2;
			}
			if (!flag)
			{
				guids = new Guid[NumberOfGuids];
				flag = SetupDiClassGuidsFromNameA(ClassName,
				   ref guids[0],
				   NumberOfGuids,
				   ref NumberOfGuids);
				if ((!flag) || (NumberOfGuids == 0))
				{
					return -2;
				}
			}

			// Получение handle присутствующих в системе устройств выбранного класса
			DeviceInfoSet = SetupDiGetClassDevsA(ref guids[0],
				0,
				IntPtr.Zero,
				DIGCF_PRESENT);
			if (DeviceInfoSet.ToInt64() == -1)
			{
				return -1;
			}

			//Получить информацию об устройстве с указанным индексом
			DeviceInfoData.cbSize = Marshal.SizeOf(typeof(SP_DEVINFO_DATA));
			if (!SetupDiEnumDeviceInfo(DeviceInfoSet, DeviceIndex, DeviceInfoData))
			{
				SetupDiDestroyDeviceInfoList(DeviceInfoSet);
				return -1;
			}

			// Имя устройства: friendly name, если его нет - описание
			DeviceName.EnsureCapacity(MAX_DEV_LEN);
			flag = SetupDiGetDeviceRegistryPropertyA(DeviceInfoSet, DeviceInfoData,
				SPDRP_FRIENDLYNAME, IntPtr.Zero, DeviceName, MAX_DEV_LEN, IntPtr.Zero)
				|| SetupDiGetDeviceRegistryPropertyA(DeviceInfoSet, DeviceInfoData,
				SPDRP_DEVICEDESC, IntPtr.Zero, DeviceName, MAX_DEV_LEN, IntPtr.Zero);
			SetupDiDestroyDeviceInfoList(DeviceInfoSet);
			return flag ? 0 : -3;
		}
	}
}
