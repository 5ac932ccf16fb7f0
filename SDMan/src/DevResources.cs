using System;
using System.Runtime.InteropServices;

namespace SDMan
{
	/// <summary>
	/// Структуры, предназначенные для определения ресурсов устройств
	/// </summary>
	public class DevResources
	{
		/// <summary>
		/// Byte size of each resource header that precedes its range entries in the buffer; ranges
		/// are read starting at this offset. IO_DES fields sum to 4+4+8+8+4 = 28.
		/// </summary>
		public const int sizIO_HEADER = 28;
		public const int sizDMA_HEADER = 16;
		/// <summary>
		/// IRQ_DES is five 4-byte fields (20 bytes) and DMA_DES four (16); MEM_DES sums to 32.
		/// </summary>
		public const int sizIRQ_HEADER = 20;
		public const int sizMEM_HEADER = 32;

		/// <summary>
		/// Resource types 1..4, passed as TypR to OpenResources and on to CM_Get_Next_Res_Des;
		/// OpenResources opens nothing for any other value.
		/// </summary>
		public const int ResType_Mem = 0x00000001;
		public const int ResType_IO = 0x00000002;
		public const int ResType_DMA = 0x00000003;
		public const int ResType_IRQ = 0x00000004;


		/// <summary>
		/// Config manager return codes compared against CM_* results; CR_NO_SUCH_VALUE is also the
		/// end-of-list code the form checks when enumerating classes.
		/// </summary>
		public const int CR_SUCCESS = 0;
		public const int CR_NO_MORE_LOG_CONF = 14;
		public const int CR_BUFFER_SMALL = 26;
		public const int CR_NO_SUCH_VALUE = 37;
		public const int CR_INVALID_DATA = 31;

		/// <summary>
		/// Each group is a mask followed by the values the masked bits can take, e.g. (MD_Flags
		/// &amp; fMD_MemoryType) == fMD_RAM means read/write memory.
		/// </summary>
		public const int fMD_MemoryType = 0x1;
		public const int fMD_ROM = 0x0;//(bit#0)
		public const int fMD_RAM = 0x1;// 1=> read/write memory, 0 = ROM

		public const int fMD_32_24 = 0x2;// 1 => 32-bit addr,0 =>24-bit addr
		public const int fMD_24 = 0x0;	// (bits 1-2)
		public const int fMD_32 = 0x2;

		public const int fMD_Prefetchable = 0x4;// 1 => prefetchable, 0 =>nonprefetch.
		public const int fMD_PrefetchDisallowed = 0x0;// (bit#2)
		public const int fMD_PrefetchAllowed = 0x4;

		public const int fMD_Readable = 0x8;	// 1 => readable, 0 => read-disallowed
		public const int fMD_ReadAllowed = 0x0;// (bit#3)
		public const int fMD_ReadDisallowed = 0x8;

		public const int fMD_CombinedWrite = 0x10;// 1 => write-combine-able,0=>no combined writes
		public const int fMD_CombinedWriteDisallowed = 0x0;// (bit#4)    
		public const int fMD_CombinedWriteAllowed = 0x10;

		public const int fIOD_PortType = 0x1;
		public const int fIOD_Memory = 0x0;
		public const int fIOD_IO = 0x1;
		public const int IOA_Local = 0xff;
		            
		/// <summary>
		/// mDD_Width covers two bits, so after masking the width is compared with fDD_BYTE,
		/// fDD_WORD or fDD_DWORD.
		/// </summary>
		public const int mDD_Width = 0x3;
		public const int fDD_BYTE =0x0;
		public const int fDD_WORD = 0x1;
		public const int fDD_DWORD = 0x2;

		public const int mIRQD_Share = 1;
		public const int fIRQD_Exclusive = 0x0;
		public const int fIRQD_Share = 0x1;
		public const int mIRQD_Edge_Level = 0x2;
		public const int fIRQD_Level = 0x0;
		public const int fIRQD_Edge = 0x2;

		private const int DIGCF_PRESENT = 0x00000002;
		private const int MAX_DEV_LEN = 1000;
		private const int SPDRP_FRIENDLYNAME = 12;
		private const int SPDRP_DEVICEDESC = 0;


		//
		// Summary:
		//     Структура, содержащая сведения о диапазоне памяти
		[StructLayout(LayoutKind.Sequential)]
		public class MEM_RANGE
		{
			/// <summary>
			/// Field order and types must match the native layout, since PtrToStructure fills these
			/// by position from the buffer.
			/// </summary>
			public UInt64 MR_Align;
			public UInt32 MR_nBytes;
			public UInt64 MR_Min;
			public UInt64 MR_Max;
			public UInt32 MR_Flags;
			public UInt32 MR_Reserved;
		}

		//
		// Summary:
		//     Заголовок ресурса памяти
		//Fields:
		//    MD_Count;	
		//    MD_Type;	
		//    MD_Alloc_Base; 
		//    MD_Alloc_End;
		//    MD_Flags;
		//    MD_Reserved;
		[StructLayout(LayoutKind.Sequential)]
		public class MEM_DES
		{
			public UInt32 MD_Count;
			/// <summary>
			/// Holds the byte size of each range entry that follows the header; the form uses it as
			/// the stride and divisor when walking ranges.
			/// </summary>
			public UInt32 MD_Type;
			public UInt64 MD_Alloc_Base;
			public UInt64 MD_Alloc_End;
			public UInt32 MD_Flags;
			public UInt32 MD_Reserved;
		}

		[StructLayout(LayoutKind.Sequential)]
		public class IO_RANGE
		{
			public UInt64 IOR_Align;
			public UInt32 IOR_nPorts;
			public UInt64 IOR_Min;
			public UInt64 IOR_Max;
			public UInt32 IOR_RangeFlags;
			public UInt64 IOR_Alias;
		}

		[StructLayout(LayoutKind.Sequential)]
		public class IO_DES
		{
			public UInt32 IOD_Count;
			public UInt32 IOD_Type;
			public UInt64 IOD_Alloc_Base;
			public UInt64 IOD_Alloc_End;
			public UInt32 IOD_DesFlags;
		}

		[StructLayout(LayoutKind.Sequential)]
		public class DMA_RANGE
		{
			public UInt32 DR_Min;
			public UInt32 DR_Max;
			public UInt32 DR_Flags;
		}

		[StructLayout(LayoutKind.Sequential)]
		public class DMA_DES
		{
			public UInt32 DD_Count;
			public UInt32 DD_Type;
			public UInt32 DD_Flags;
			public UInt32 DD_Alloc_Chan;
		}


		[StructLayout(LayoutKind.Sequential)]
		public class IRQ_RANGE
		{
			public UInt32 IRQR_Min;
			public UInt32 IRQR_Max;
			public UInt32 IRQR_Flags;
		}

		[StructLayout(LayoutKind.Sequential)]
		public class IRQ_DES
		{
			public UInt32 IRQD_Count;
			public UInt32 IRQD_Type;
			public UInt32 IRQD_Flags;
			public UInt32 IRQD_Alloc_Num;
			public UInt32 IRQD_Affinity;
		}

		/// <summary>
		/// Declared as a class, so it is passed to SetupDiEnumDeviceInfo by pointer without ref.
		/// </summary>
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

		// Summary:
		//     Функции, импортированные из  DLL:
		//     SetupDiClassGuidsFromName -  возвращает список GUID классов по имени класса
		//     SetupDiGetClassDevs - возвращает handle набора сведений об устройствах указанного класса;
		//				при флаге DIGCF_PRESENT в набор входят только присутствующие в системе устройства.
		//     SetupDiEnumDeviceInfo - возвращает информацию об устройствах
		//     SetupDiDestroyDeviceInfoList - высвобождает определённый набор хендлов
		// 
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
		private static extern bool SetupDiDestroyDeviceInfoList(
		   IntPtr DeviceInfoSet);


		// Summary: Functions , импортированные из  DLL:
		//     CM_Get_First_Log_Conf
		//     CM_Get_Next_Res_Des
		//     CM_Free_Res_Des_Handle
		//     CM_Free_Log_Conf_Handle
		//     CM_Get_Res_Des_Data_Size
		//     CM_Get_Res_Des_Data
		// 		
		[DllImport("cfgmgr32.dll")]
		private static extern UInt32 CM_Get_First_Log_Conf(
		   ref UInt32 Conf,
		   UInt32 DevInst,
		   UInt32 Flag);


		[DllImport("cfgmgr32.dll")]
		private static extern UInt32 CM_Get_Next_Res_Des(
		   ref UInt32 ResHandle,
		   UInt32 CurrConf,
		   UInt32 TypResource,
		   UInt32 ptr,
		   UInt32 Flag);

		[DllImport("cfgmgr32.dll")]
		private static extern UInt32 CM_Free_Res_Des_Handle(
		   UInt32 handle);

		[DllImport("cfgmgr32.dll")]
		private static extern UInt32 CM_Free_Log_Conf_Handle(
		   UInt32 handle);

		[DllImport("cfgmgr32.dll")]
		private static extern UInt32 CM_Get_Res_Des_Data_Size(
		   ref UInt32 handle,
		   UInt32 ResHandle,
		   UInt32 Flag);

		[DllImport("cfgmgr32.dll")]
		private static extern UInt32 CM_Get_Res_Des_Data(
		   UInt32 ResHandle,
		   IntPtr buf,
		   UInt32 size,
		   UInt32 Flag);

		/// <summary>
		/// Enumeration state is static, so only one resource enumeration can be open at a time in
		/// the whole program.
		/// </summary>
		static private bool FResourceOpen;
		static public IntPtr FBufForRes;
		static private UInt32 FResourceType;
		static private UInt32 CurrConf;
		static private IntPtr FResDeviceInfoSet;
		static private UInt32 ResHandle;
		static private UInt32 PrevResHandle;
		static private bool FNoResourses;
		static private UInt32 sizeResFu;

		//
		// Summary:
		//     Открывает перечисление ресурсов заданного типа для устройства

		//
		// Parameters:
		//   TypR: Тип ресурса (1...4)

		//   ClassName: Имя класса устройства

		//   DeviceIndex: Указывает устройство, для которого исплользуются ресурсы

		//
		// Returns:
		//     true - ресурсы найдены, false - ресурсов нет или произошла ошибка
		static public bool OpenResources(UInt32 TypR, string ClassName, Int32 DeviceIndex)
		{
			Guid[] guids = new Guid[1];
			UInt32 NumberOfGuids = 0;
			SP_DEVINFO_DATA DeviceInfoData = new SP_DEVINFO_DATA();
			bool flag;

			// Already open: returns false without touching state. Almost every exit below marks
			// the enumeration open even on failure, so CloseResources must follow each call.
			if (FResourceOpen)
			{
				return false;
			}

			FBufForRes = IntPtr.Zero;

			// Unknown type: marked open with no resources, so ExtractResourceInfo then returns -1.
			if ((TypR != ResType_Mem) && (TypR != ResType_IO) && (TypR != ResType_DMA) && (TypR != ResType_IRQ))
			{
				FResourceType = TypR;
				FResourceOpen = true;
				CurrConf = 0;
				FResDeviceInfoSet = System.IntPtr.Zero;
				ResHandle = 0;
				PrevResHandle = 0;
				FNoResourses = true;
				return false;
			}

			//Определить GUID класса
			flag = SetupDiClassGuidsFromNameA(ClassName,
			   ref guids[0],
			   NumberOfGuids,
			   ref NumberOfGuids);
			//Если нет GUIDs - некорректное имя класса
			if (NumberOfGuids == 0)
			{
				// This exit leaves FResourceOpen false, unlike the later failure exits.
				return false;
			}
			//Если массив пустой, Определить его реальный размер
			if (!flag)
			{
				// The first call passes size 0 and only learns the count; a name with 2 GUIDs
				// reports 2 and the second call fills the array. Only guids[0] is used afterwards.
				guids = new Guid[NumberOfGuids];
				flag = SetupDiClassGuidsFromNameA(ClassName,
				   ref guids[0],
				   NumberOfGuids,
				   ref NumberOfGuids);
				//Если нет GUIDs - некорректное имя класса
				if ((!flag) || (NumberOfGuids == 0))
				{
					return false;
				}
			}

			// Получение handle присутствующих в системе устройств выбранного класса
			FResDeviceInfoSet = SetupDiGetClassDevsA(ref guids[0],
				0,
				IntPtr.Zero,
				DIGCF_PRESENT);
			//Если не найдено, то выйти из функции
			if (FResDeviceInfoSet.ToInt64() == -1)
			{
				// SetupDiGetClassDevs reports failure as INVALID_HANDLE_VALUE (-1).
				FResourceType = TypR;
				FResourceOpen = true;
				CurrConf = 0;
				FResDeviceInfoSet = System.IntPtr.Zero;
				ResHandle = 0;
				PrevResHandle = 0;
				FNoResourses = true;
				guids = null;
				return false;
			}

			//Получить информацию об устройства с указанным индексом
			DeviceInfoData.cbSize = sizIO_HEADER;
			DeviceInfoData.DevInst = 0;
			DeviceInfoData.ClassGuid = System.Guid.Empty;
			DeviceInfoData.Reserved = 0;
			// DeviceIndex is the zero-based member index among present devices of the class; an
			// index past the end makes this call fail.
			flag = SetupDiEnumDeviceInfo(FResDeviceInfoSet,
				(UInt32)DeviceIndex,
				DeviceInfoData);
			//Если нет устройства с указанным индексом- выход
			if (!flag)
			{
				SetupDiDestroyDeviceInfoList(FResDeviceInfoSet);
				FResourceType = TypR;
				FResourceOpen = true;
				CurrConf = 0;
				FResDeviceInfoSet = System.IntPtr.Zero;
				ResHandle = 0;
				PrevResHandle = 0;
				FNoResourses = true;
				guids = null;
				return false;
			}

			//Хендл конфигурации
			CurrConf = 0;
			// Хэндл ресурсов
			ResHandle = 0;
			// Получение первой логической конфигурации устройства
			UInt32 result = CM_Get_First_Log_Conf(ref CurrConf,
				(UInt32)DeviceInfoData.DevInst,
				2);
			// No allocated configuration (flag 2, ALLOC_LOG_CONF): fall back to the boot
			// configuration (flag 3, BOOT_LOG_CONF).
			if (result == CR_NO_MORE_LOG_CONF)
			{
				result = CM_Get_First_Log_Conf(ref CurrConf, (UInt32)DeviceInfoData.DevInst, 3);
			}

			//Если нет конфигурации
			if (result != CR_SUCCESS)
			{
				SetupDiDestroyDeviceInfoList(FResDeviceInfoSet);
				FResourceType = TypR;
				FResourceOpen = true;
				CurrConf = 0;
				FResDeviceInfoSet = System.IntPtr.Zero;
				ResHandle = 0;
				PrevResHandle = 0;
				FNoResourses = true;
				guids = null;
				return false;
			}
			// Получение первого ресурса
			result = CM_Get_Next_Res_Des(ref ResHandle,
				CurrConf,
				TypR,
				0,
				0);

			// Корректен первый ресурс 
			if (result == CR_SUCCESS)
			{
				// On success ResHandle holds the first descriptor of type TypR and the device info
				// set and the configuration stay open until CloseResources.
				FResourceType = TypR;
				FResourceOpen = true;
				PrevResHandle = 0;
				FNoResourses = false;
				guids = null;
				return true;
			}
			else //Если ресурсов данного типа нет
			{
				//Высвобождение хэндла н/з устройств
				SetupDiDestroyDeviceInfoList(FResDeviceInfoSet);
				CM_Free_Log_Conf_Handle(CurrConf);

				FResourceType = TypR;
				FResourceOpen = true;
				CurrConf = 0;
				FResDeviceInfoSet = System.IntPtr.Zero;
				ResHandle = 0;
				PrevResHandle = 0;
				FNoResourses = true;
				guids = null;
				return false;
			}
		}

		//
		// Summary:
		//     Закрывает перечисление ресурсов и освобождает выделенную память

		//
		// Returns:
		//     true - ресурсы были открыты и закрыты,
		//     false - ресурсы не были открыты
		static public bool CloseResources()
		{
			// The buffer is freed even when nothing is open, so the pointer the caller last read
			// becomes invalid here.
			if (FBufForRes != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(FBufForRes);
				FBufForRes = IntPtr.Zero;
			}
			if (!FResourceOpen)
			{
				return false;
			}
			FResourceOpen = false;
			FResourceType = 0;
			if (ResHandle != 0)
			{
				CM_Free_Res_Des_Handle(ResHandle);
				ResHandle = 0;
			}
			if (CurrConf != 0)
			{
				CM_Free_Log_Conf_Handle(CurrConf);
				CurrConf = 0;
			}
			if (FResDeviceInfoSet != IntPtr.Zero)
			{
				SetupDiDestroyDeviceInfoList(FResDeviceInfoSet);
				FResDeviceInfoSet = IntPtr.Zero;
			}
			return true;
		}

		//
		// Summary:
		//     Считывает данные текущего ресурса в FBufForRes и переходит к следующему ресурсу

		//
		// Parameters:
		//   NextResExist:
		//     true - есть следующий ресурс для очередного вызова функции

		//
		// Returns:
		//     Размер данных ресурса при успешном выполнении,
		//     -1, -2, -3, -4, -5 в случаях ошибок
		// 
		static public int ExtractResourceInfo(ref bool NextResExist)
		{
			UInt32 DataResSize = 0;
			// Each call frees the previous buffer, so a structure must be copied out of FBufForRes
			// before the next call.
			if (FBufForRes != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(FBufForRes);
			}
			FBufForRes = IntPtr.Zero;
			// -1 when OpenResources found nothing or got an invalid type; -2 when no current
			// handle remains, e.g. after the last resource was consumed.
			if (FNoResourses)
			{
				NextResExist = false;
				return -1;
			}
			//Если хэндл не определён - ошибка
			if (ResHandle == 0)
			{
				NextResExist = false;
				return -2;
			}
			//Получение размера данных ресурса
			UInt32 CodeReturned = CM_Get_Res_Des_Data_Size(ref DataResSize,
				ResHandle,
				0);
			// The allocation after this check is at least MAX_DEV_LEN bytes: a 36-byte descriptor
			// still gets 1000 bytes, so reading a full header stays inside it; a 1200-byte one
			// gets 1200.
			if (CodeReturned != CR_SUCCESS)
			{
				NextResExist = false;
				return -3;
			}
			//Запись размера данных
			sizeResFu = DataResSize;
			//Выделение памяти под буфер
			FBufForRes =
			Marshal.AllocHGlobal((int)Math.Max(sizeResFu, (UInt32)MAX_DEV_LEN));
			//Получение данных ресурса
			CodeReturned = CM_Get_Res_Des_Data(ResHandle,
				FBufForRes,
				sizeResFu,
				0);
			//Обработка ошибок
			if (CodeReturned == CR_BUFFER_SMALL)
			{
				return -4;
			}

			if (CodeReturned != CR_SUCCESS)
			{
				NextResExist = false;
				return -5;
			}
			//Получение следующего ресурса
			PrevResHandle = 0;
			// The next descriptor is looked up relative to the current one, so the current handle
			// is freed only after this call.
			CodeReturned = CM_Get_Next_Res_Des(ref PrevResHandle,
				ResHandle,
				FResourceType,
				0,
				0);
			if (CodeReturned == CR_SUCCESS)
			{
				NextResExist = true;
				// Высвобождение хэндла
				CM_Free_Res_Des_Handle(ResHandle);
				//Переход к следующему ресурсу
				ResHandle = PrevResHandle;
				PrevResHandle = 0;
			}
			else
			{
				//Ресурсов больше нет
				NextResExist = false;
				//Высвобождение хэндла
				CM_Free_Res_Des_Handle(ResHandle);
				ResHandle = 0;
				PrevResHandle = 0;
			}
			// Returns the native data size, which can be smaller than the allocated buffer.
			return (int)sizeResFu;
		}
	}
}
