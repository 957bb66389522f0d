/*
 * Queries Windows kernel32 for the processor topology and the process affinity masks, and turns
 * the results into managed summary structs. GetCPUInfos calls GetLogicalProcessorInformationEx
 * twice: first to learn the buffer size, then to fill an unmanaged buffer. It walks the
 * variable-length entries by their Size field and dispatches on each entry's Relationship to build
 * core, group, cache and NUMA lists. Private structs mirror the native layouts with Pack = 4 and
 * overlap the per-relationship bodies in an explicit-layout union, and ReadEntryArray reads arrays
 * that extend past those fixed struct sizes. GROUP_AFFINITY turns a bit mask into CPU numbers, and
 * the public structs print themselves as JSON-like text through ArrayToString.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;

namespace DentalConfig
{
	public class CPUInformation {

		/// <summary>
		/// Native layout for processor core and package entries. The two bytes plus 20 reserved
		/// bytes put GroupCount at offset 22 and the first group mask right after it. Only one
		/// GROUP_AFFINITY is held inline, even when GroupCount is larger.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		private struct PROCESSOR_RELATIONSHIP {
			public byte Flags;
			public byte EfficiencyClass;
			private readonly UInt16 Reserved1;
			private readonly UInt32 Reserved2;
			private readonly UInt32 Reserved3;
			private readonly UInt32 Reserved4;
			private readonly UInt32 Reserved5;
			private readonly UInt16 Reserved6;
			public UInt16 GroupCount;
			private GROUP_AFFINITY _GroupMask;

			/// <summary>
			/// Copies the single inline mask into a fresh unmanaged block and reads GroupCount
			/// entries back from it. GetCPUInfos uses only element 0 of this result for cores, and
			/// uses ReadEntryArray on the native entry for package masks.
			/// </summary>
			public GROUP_AFFINITY[] GroupMask {
				get {
					int GroupAffinitySize = Marshal.SizeOf<GROUP_AFFINITY>();
					IntPtr ptr = Marshal.AllocHGlobal(GroupAffinitySize);
					Marshal.StructureToPtr(_GroupMask, ptr, false);

					GROUP_AFFINITY[] result = new GROUP_AFFINITY[GroupCount];
					for (int i = 0; i < GroupCount; i++) {
						IntPtr addPtr = IntPtr.Add(ptr, i * GroupAffinitySize);
						result[i] = Marshal.PtrToStructure<GROUP_AFFINITY>(addPtr);
					}

					// The block can be freed here because PtrToStructure has already copied each
					// element into the managed array.
					Marshal.FreeHGlobal(ptr);
					return result;
				}
			}

			/// <summary>
			/// Any Flags value other than exactly 1 reads as false. CPUCoreInfo turns true into
			/// LogicalCores = 2 and false into 1.
			/// </summary>
			public bool IsMultiThreaded { get => (Flags == 1); }
		}

		/// <summary>
		/// Native layout for a group entry. The two counts plus 20 reserved bytes place the first
		/// PROCESSOR_GROUP_INFO where the native array starts, and GetCPUInfos reads all
		/// ActiveGroupCount elements through ReadEntryArray.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		private struct GROUP_RELATIONSHIP {
			public UInt16 MaximumGroupCount;
			public UInt16 ActiveGroupCount;
			private readonly UInt32 Reserved1;
			private readonly UInt32 Reserved2;
			private readonly UInt32 Reserved3;
			private readonly UInt32 Reserved4;
			private readonly UInt32 Reserved5;
			private PROCESSOR_GROUP_INFO _GroupInfo;

			/// <summary>
			/// Same copy-and-read pattern as PROCESSOR_RELATIONSHIP.GroupMask, sized by
			/// ActiveGroupCount instead of GroupCount.
			/// </summary>
			public PROCESSOR_GROUP_INFO[] GroupInfo {
				get {
					int ProcessorGroupInfoSize = Marshal.SizeOf<PROCESSOR_GROUP_INFO>();
					IntPtr ptr = Marshal.AllocHGlobal(ProcessorGroupInfoSize);
					Marshal.StructureToPtr(_GroupInfo, ptr, false);

					PROCESSOR_GROUP_INFO[] result = new PROCESSOR_GROUP_INFO[ActiveGroupCount];
					for (int i = 0; i < ActiveGroupCount; i++) {
						IntPtr addPtr = IntPtr.Add(ptr, i * ProcessorGroupInfoSize);
						result[i] = Marshal.PtrToStructure<PROCESSOR_GROUP_INFO>(addPtr);
					}

					Marshal.FreeHGlobal(ptr);
					return result;
				}
			}
		}

		/// <summary>
		/// Mask is pointer-sized, so it holds 32 bits in a 32-bit process and 64 bits in a 64-bit
		/// one. Callers treat each set bit as one logical processor numbered within Group.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		private struct GROUP_AFFINITY {
			public UIntPtr Mask;
			public UInt16 Group;
			private UInt16 Reserved1;
			private UInt16 Reserved2;
			private UInt16 Reserved3;

			/// <summary>
			/// Yields the index of each set bit, lowest first, by testing bit 0 and shifting right
			/// UIntPtr.Size * 8 times. A mask of 0b1010 yields 1 then 3, and a zero mask yields
			/// nothing.
			/// </summary>
			public IEnumerable<UInt32> AffinitizedProcessors {
				get {
					UInt64 mask = Mask.ToUInt64();
					for (UInt32 c = 0; c < UIntPtr.Size * 8; c++) {
						if ((mask & 0b1) == 0b1) {
							yield return c;
						}
						mask >>= 1;
					}
				}
			}

			/// <summary>
			/// Counts set bits by materialising AffinitizedProcessors; 0b1010 gives 2. GetCPUInfos
			/// sums this over the package masks to get the logical core count.
			/// </summary>
			public int MaskSize { get => (new List<UInt32>(AffinitizedProcessors)).Count; }

			/// <summary>
			/// Highest set bit index, taken from the last element because AffinitizedProcessors
			/// yields in ascending order; 0b1010 gives 3. A zero mask leaves the list empty, so the
			/// index access throws.
			/// </summary>
			public UInt32 MaskMax {
				get {
					List<UInt32> cpuIDs = new List<UInt32>(AffinitizedProcessors);
					return (cpuIDs[cpuIDs.Count - 1]);
				}
			}

			public override string ToString() {
				// Binary text of the mask, left-padded with zeros to the pointer width. For
				// example, 0b1010 in a 64-bit process prints as 60 zeros followed by 1010.
				return Convert.ToString((long)Mask.ToUInt64(), 2).PadLeft(UIntPtr.Size * 8, '0');
			}
		}

		/// <summary>
		/// Public result of GetCPUInfos; all four arrays come from the same native query.
		/// </summary>
		public struct CPUInfo {
			public int PhysicalCoreCount;
			public int LogicalCoreCount;
			public int CPUGroupCount;
			public CPUCoreInfo[] CPUCoreInfos;
			public GroupInfo[] CPUGroupInfos;
			public CacheInfo[] CacheInfos;
			public NumaInfo[] NumaInfos;

			/// <summary>
			/// PhysicalCoreCount is not passed in but taken from the number of core entries, so
			/// cpuCoreInfos must not be null. GetCPUInfos passes its summed package bit count as
			/// logicalCoreCount.
			/// </summary>
			public CPUInfo(int logicalCoreCount, int cpuGroupCount
						, CPUCoreInfo[] cpuCoreInfos, GroupInfo[] cpuGroupInfos
						, CacheInfo[] cacheInfos, NumaInfo[] numaInfos) {
				this.LogicalCoreCount = logicalCoreCount;
				this.CPUGroupCount = cpuGroupCount;
				this.CPUCoreInfos = cpuCoreInfos;
				this.CPUGroupInfos = cpuGroupInfos;
				this.CacheInfos = cacheInfos;
				this.NumaInfos = numaInfos;
				PhysicalCoreCount = cpuCoreInfos.Length;
			}

			/// <summary>
			/// Builds nested JSON-like text from each element's own ToString. On the default value
			/// that GetCPUInfos returns after a failure, the arrays are null and ArrayToString
			/// throws on them.
			/// </summary>
			public override string ToString() {
				string coreInfos = ArrayToString(CPUCoreInfos);
				string groupInfos = ArrayToString(CPUGroupInfos);
				string cacheInfos = ArrayToString(CacheInfos);
				string numaInfos = ArrayToString(NumaInfos);

				return string.Format("{{\"class\":\"CPUInfo\", \"PhysialCoreCount\":{0}, \"LogicalCoreCount\":{1}, "
									+ "\"CPUGroupCount\":{2}, \"CPUCoreInfos\":{3}, \"CPUGroupInfos\":{4}, "
									+ "\"CPUCacheInfos\":{5}, \"NumaInfos\":{6}}}", 
									PhysicalCoreCount, LogicalCoreCount, CPUGroupCount, 
									coreInfos, groupInfos, cacheInfos, numaInfos);
			}
		}

		public struct CPUCoreInfo {
			public int LogicalCores;
			public bool IsHyperThreaded;
			public int EfficiencyClass;
			public int Group;
			public UInt32[] CPUIDs;

			/// <summary>
			/// LogicalCores is derived rather than counted: it is 2 when the core is flagged as
			/// hyper-threaded and 1 otherwise, regardless of how many IDs cpuIDs holds.
			/// </summary>
			public CPUCoreInfo(bool isHyperThreaded, int efficiencyClass, int group, UInt32[] cpuIDs) {
				this.IsHyperThreaded = isHyperThreaded;
				this.EfficiencyClass = efficiencyClass;
				this.Group = group;
				this.LogicalCores = isHyperThreaded ? 2 : 1;
				this.CPUIDs = cpuIDs;
			}

			public override string ToString() {
				string idString = ArrayToString(CPUIDs);

				return string.Format("{{\"class\":\"CoreInfo\", \"LogicalCores\":{0}, \"IsHyperThreaded\":{1}, " 
									+ "\"EfficiencyClass\":{2}, \"Group\":{3}, \"CPUIDs\":{4}}}",
									LogicalCores, IsHyperThreaded, EfficiencyClass, Group, idString);
			}
		}

		/// <summary>
		/// One processor group: its active and maximum processor counts, plus the set-bit indices
		/// of its active mask, numbered within that group.
		/// </summary>
		public struct GroupInfo {
			public int ActiveCPUs;
			public int MaxCPUs;
			public UInt32[] CPUIDs;

			public GroupInfo(int activeCPUs, int maxCPUs, UInt32[] cpuIDs) {
				this.ActiveCPUs = activeCPUs;
				this.MaxCPUs = maxCPUs;
				this.CPUIDs = cpuIDs;
			}

			public override string ToString() {
				string idString = ArrayToString(CPUIDs);

				return string.Format("{{\"class\":\"GroupInfo\", \"ActiveCPUs\":{0}, \"MaxCPUs\":{1}, \"CPUIDs\":{2}}}", 
									ActiveCPUs, MaxCPUs, idString);
			}
		}

		/// <summary>
		/// One NUMA node: its number and the set-bit indices of its group mask.
		/// </summary>
		public struct NumaInfo {
			public UInt32 NodeNumber;
			public uint[] CPUIDs;

			public NumaInfo(uint nodeNumber, uint[] cpuIDs) {
				this.NodeNumber = nodeNumber;
				this.CPUIDs = cpuIDs;
			}

			public override string ToString() {
				string idString = ArrayToString(CPUIDs);

				return string.Format("{{\"class\":\"NumaInfo\", \"NodeNumber\":{0}, \"CPUIDs\":{1}}}", 
									NodeNumber, idString);
			}
		}

		/// <summary>
		/// Values follow declaration order starting from 0, matching the native cache type
		/// numbering that is read straight into CACHE_RELATIONSHIP.Type.
		/// </summary>
		public enum PROCESSOR_CACHE_TYPE {
			CacheUnified, CacheInstruction, CacheData, CacheTrace
		}

		/// <summary>
		/// Managed copy of one cache entry. CPUIDs lists the set bits of the cache's group mask,
		/// numbered within Group.
		/// </summary>
		public struct CacheInfo {
			public byte Level;
			public PROCESSOR_CACHE_TYPE Type;
			public byte Associativity;
			public ushort LineSize;
			public uint CacheSize;
			public ushort Group;
			public uint[] CPUIDs;

			public CacheInfo(byte level, PROCESSOR_CACHE_TYPE type, byte associativity, ushort lineSize, uint cacheSize, ushort group, uint[] cpus) {
				this.Level = level;
				this.Type = type;
				this.Associativity = associativity;
				this.LineSize = lineSize;
				this.CacheSize = cacheSize;
				this.Group = group;
				this.CPUIDs = cpus;
			}

			public override string ToString() {
				string idString = ArrayToString(CPUIDs);

				// Type is wrapped in quotes because an enum formats as its name, for example
				// "CacheData".
				return string.Format("{{\"class\":\"CacheInfo\", \"Level\":{0}, \"Type\":\"{1}\", \"Associativity\":{2}, "
									+ "\"LineSize\":{3}, \"CacheSize\":{4}, \"Group\":{5}, \"CPUIDs\":{6}}}",
									Level, Type, Associativity, LineSize, CacheSize, Group, idString);
			}
		}

		/// <summary>
		/// Fixed-size native layout with a single GROUP_AFFINITY after the reserved block, so
		/// GetCPUInfos reads the cache mask straight from the union without ReadEntryArray.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		private struct CACHE_RELATIONSHIP {
			public Byte Level;
			public Byte Associativity;
			public UInt16 LineSize;
			public UInt32 CacheSize;
			public PROCESSOR_CACHE_TYPE Type;
			private readonly UInt32 Reserved1;
			private readonly UInt32 Reserved2;
			private readonly UInt32 Reserved3;
			private readonly UInt32 Reserved4;
			private readonly UInt32 Reserved5;
			public GROUP_AFFINITY GroupMask;
		}

		/// <summary>
		/// The numeric values are passed to the native call as is. GetCPUInfos requests RelationAll
		/// so that one buffer holds entries of every kind.
		/// </summary>
		private enum LOGICAL_PROCESSOR_RELATIONSHIP : uint {
			RelationProcessorCore,
			RelationNumaNode,
			RelationCache,
			RelationProcessorPackage,
			RelationGroup,
			RelationAll = 0xffff
		}

		/// <summary>
		/// Fixed-size native layout whose single group mask is read directly from the union, as for
		/// caches.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		private struct NUMA_NODE_RELATIONSHIP {
			public UInt32 NodeNumber;
			private readonly UInt32 Reserved1;
			private readonly UInt32 Reserved2;
			private readonly UInt32 Reserved3;
			private readonly UInt32 Reserved4;
			private readonly UInt32 Reserved5;
			public GROUP_AFFINITY GroupMask;
		}

		/// <summary>
		/// The two counts are single bytes, and the pointer-sized mask follows 38 bytes of padding.
		/// The mask is private and exposed wrapped in a GROUP_AFFINITY so its bit helpers can be
		/// reused.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		private struct PROCESSOR_GROUP_INFO {
			public byte MaximumProcessorCount;
			public byte ActiveProcessorCount;
			private readonly UInt16 Reserved1;
			private readonly UInt32 Reserved2;
			private readonly UInt32 Reserved3;
			private readonly UInt32 Reserved4;
			private readonly UInt32 Reserved5;
			private readonly UInt32 Reserved6;
			private readonly UInt32 Reserved7;
			private readonly UInt32 Reserved8;
			private readonly UInt32 Reserved9;
			private readonly UInt32 Reserved10;
			private UIntPtr _ActiveProcessorMask;

			/// <summary>
			/// Wraps only the mask, so Group stays 0 in the returned value.
			/// </summary>
			public GROUP_AFFINITY ActiveProcessorMask { get => new GROUP_AFFINITY { Mask = _ActiveProcessorMask }; }
		}

		/// <summary>
		/// Header of each variable-length entry. Size is this entry's byte length in the native
		/// buffer, and GetCPUInfos adds it to the offset to reach the next entry.
		/// </summary>
		private struct SYSTEM_LOGICAL_PROCESSOR_INFORMATION_EX {
			/// <summary>
			/// All relationship bodies overlap at offset 0; only the member that matches
			/// Relationship holds meaningful data.
			/// </summary>
			[StructLayout(LayoutKind.Explicit)]
			public struct ProcessorRelationUnion {
				[FieldOffset(0)]
				public PROCESSOR_RELATIONSHIP Processor;
				[FieldOffset(0)]
				public NUMA_NODE_RELATIONSHIP NumaNode;
				[FieldOffset(0)]
				public CACHE_RELATIONSHIP Cache;
				[FieldOffset(0)]
				public GROUP_RELATIONSHIP Group;
			}
			public LOGICAL_PROCESSOR_RELATIONSHIP Relationship;
			public UInt32 Size;
			public ProcessorRelationUnion RelationUnion;
		}

		/// <summary>
		/// SetLastError = true is what lets GetCPUInfos read the Win32 error through
		/// Marshal.GetLastWin32Error after this call.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
		private static extern bool GetLogicalProcessorInformationEx(
			LOGICAL_PROCESSOR_RELATIONSHIP RelationshipType, 
			IntPtr Buffer, 
			ref UInt32 ReturnedLength);

		[DllImport("kernel32.dll", SetLastError = false, ExactSpelling = true)]
		private static extern UInt32 GetActiveProcessorCount(UInt16 ProcessorGroup);

		[DllImport("kernel32.dll", SetLastError = false, ExactSpelling = true)]
		private static extern UInt16 GetActiveProcessorGroupCount();

		[DllImport("kernel32.dll", SetLastError = false, ExactSpelling = true)]
		private static extern UIntPtr GetCurrentProcess();

		/// <summary>
		/// Both IntPtr arguments point to caller-allocated memory that the native call fills with
		/// the process mask and the system mask.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
		private static extern bool GetProcessAffinityMask(UIntPtr processHandle, IntPtr processAff, IntPtr systemAff);

		/// <summary>
		/// Reads count consecutive T values from a native entry, starting where fieldName sits
		/// inside the union. This reaches array elements beyond the single inline element that the
		/// managed struct holds. The start is the union's offset in the entry header plus the
		/// field's offset in relationType, and element i lies i * SizeOf&lt;T&gt; bytes further on.
		/// count must not exceed the number of elements the entry holds.
		/// </summary>
		private static T[] ReadEntryArray<T>(IntPtr entryPtr, Type relationType, string fieldName, int count) {
			int first = Marshal.OffsetOf<SYSTEM_LOGICAL_PROCESSOR_INFORMATION_EX>("RelationUnion").ToInt32()
						+ Marshal.OffsetOf(relationType, fieldName).ToInt32();
			int size = Marshal.SizeOf<T>();
			T[] result = new T[count];
			for (int i = 0; i < count; i++) {
				result[i] = Marshal.PtrToStructure<T>(IntPtr.Add(entryPtr, first + i * size));
			}
			return result;
		}

		/// <summary>
		/// Fetch various CPU informations.
		/// </summary>
		/// <param name="outCPUInfo">An empty CPUInfo struct, which should then contain the desired information after the method completes.</param>
		/// <returns>True if informations are successfully retrieved, False otherwise.</returns>
		public static bool GetCPUInfos(out CPUInfo outCPUInfo) {
			try {
				UInt32 length = 0;
				// The first call passes no buffer so that length receives the required size.
				// Success here, or any error other than insufficient buffer, means no size was
				// obtained.
				if (GetLogicalProcessorInformationEx(LOGICAL_PROCESSOR_RELATIONSHIP.RelationAll, IntPtr.Zero, ref length)
					|| Marshal.GetLastWin32Error() != 122 /* ERROR_INSUFFICIENT_BUFFER */) {
					outCPUInfo = new CPUInfo();
					return false;
				}

				// length is the byte count reported by the first call; the second call may update
				// it.
				IntPtr outBuffer = Marshal.AllocHGlobal((int)length);
				if (GetLogicalProcessorInformationEx(LOGICAL_PROCESSOR_RELATIONSHIP.RelationAll, outBuffer, ref length)) {
					//Fetch Data
					List<SYSTEM_LOGICAL_PROCESSOR_INFORMATION_EX> itemList = new List<SYSTEM_LOGICAL_PROCESSOR_INFORMATION_EX>(10);
					List<IntPtr> itemPtrs = new List<IntPtr>(10);
					int offset = 0;
					// Entries differ in length, so the loop advances by each entry's own Size.
					// Pointers are kept alongside the copies because ReadEntryArray needs the
					// native bytes past the fixed struct.
					while (offset < length) {
						SYSTEM_LOGICAL_PROCESSOR_INFORMATION_EX item = Marshal.PtrToStructure<SYSTEM_LOGICAL_PROCESSOR_INFORMATION_EX>(IntPtr.Add(outBuffer, offset));
						itemList.Add(item);
						itemPtrs.Add(IntPtr.Add(outBuffer, offset));
						
						offset += (int)item.Size;
					}

					//Parse data
					int bitCount = 0, groupCount = 0;

					List<CPUCoreInfo> cpuCoreInfos = new List<CPUCoreInfo>();
					List<GroupInfo> groupInfos = new List<GroupInfo>();
					List<CacheInfo> cacheInfos = new List<CacheInfo>();
					List<NumaInfo> numaInfos = new List<NumaInfo>();
					// itemIndex keeps itemPtrs aligned with the foreach over itemList.
					int itemIndex = -1;
					foreach (SYSTEM_LOGICAL_PROCESSOR_INFORMATION_EX item in itemList){
						itemIndex++;
						//Base info
						if (item.Relationship == LOGICAL_PROCESSOR_RELATIONSHIP.RelationProcessorPackage) {
							// groupCount is overwritten for each package entry, so it ends up holding the
							// group count of the last package.
							groupCount = item.RelationUnion.Processor.GroupCount;
							// Package masks are read from the native entry so every group is
							// counted. Each mask adds its set-bit count; for example, two packages
							// with 8 bits each give bitCount 16.
							GROUP_AFFINITY[] groupMasks = ReadEntryArray<GROUP_AFFINITY>(itemPtrs[itemIndex], typeof(PROCESSOR_RELATIONSHIP), "_GroupMask", groupCount);
							for (int i = 0; i < groupCount; i++) {
								bitCount += groupMasks[i].MaskSize;
							}
						}

						//Core info
						if (item.Relationship == LOGICAL_PROCESSOR_RELATIONSHIP.RelationProcessorCore) {
							// Core entries use the same PROCESSOR_RELATIONSHIP view of the union
							// as package entries.
							bool isMultiThreaded = item.RelationUnion.Processor.IsMultiThreaded;
							int efficiencyClass = item.RelationUnion.Processor.EfficiencyClass;
							// Only element 0 of the group masks is read, so a core's group and IDs
							// come from its first mask.
							int group = item.RelationUnion.Processor.GroupMask[0].Group;
							List<UInt32> cpuIDs = new List<UInt32>(item.RelationUnion.Processor.GroupMask[0].AffinitizedProcessors);
							CPUCoreInfo cpuCoreInfo = new CPUCoreInfo(isMultiThreaded, efficiencyClass, group, cpuIDs.ToArray());
							cpuCoreInfos.Add(cpuCoreInfo);
						}

						//Group info
						if (item.Relationship == LOGICAL_PROCESSOR_RELATIONSHIP.RelationGroup) {
							// Every active group is read from the native entry, giving one
							// GroupInfo per group with IDs numbered within that group's mask.
							PROCESSOR_GROUP_INFO[] groupInfoArray = ReadEntryArray<PROCESSOR_GROUP_INFO>(itemPtrs[itemIndex], typeof(GROUP_RELATIONSHIP), "_GroupInfo", item.RelationUnion.Group.ActiveGroupCount);
							for (int i = 0; i < item.RelationUnion.Group.ActiveGroupCount; i++) {
								int activeProcessorCount = groupInfoArray[i].ActiveProcessorCount;
								int maximumProcessorCount = groupInfoArray[i].MaximumProcessorCount;
								List<UInt32> cpuIDs = new List<UInt32>(groupInfoArray[i].ActiveProcessorMask.AffinitizedProcessors);
								GroupInfo cpuGroupInfo = new GroupInfo(activeProcessorCount, maximumProcessorCount, cpuIDs.ToArray());
								groupInfos.Add(cpuGroupInfo);
							}
						}

						//Cache Info
						if (item.Relationship == LOGICAL_PROCESSOR_RELATIONSHIP.RelationCache) {
							byte associativity = item.RelationUnion.Cache.Associativity;
							uint cacheSize = item.RelationUnion.Cache.CacheSize;
							byte level = item.RelationUnion.Cache.Level;
							ushort lineSize = item.RelationUnion.Cache.LineSize;
							PROCESSOR_CACHE_TYPE type = item.RelationUnion.Cache.Type;
							ushort group = item.RelationUnion.Cache.GroupMask.Group;
							uint[] cpus = new List<UInt32>(item.RelationUnion.Cache.GroupMask.AffinitizedProcessors).ToArray();
							CacheInfo cacheInfo = new CacheInfo(level, type, associativity, lineSize, cacheSize, group, cpus);
							cacheInfos.Add(cacheInfo);
						}

						//NUMA Info
						if (item.Relationship == LOGICAL_PROCESSOR_RELATIONSHIP.RelationNumaNode) {
							UInt32 nodeNumber = item.RelationUnion.NumaNode.NodeNumber;
							List<UInt32> cpuIDs = new List<UInt32>(item.RelationUnion.NumaNode.GroupMask.AffinitizedProcessors);
							NumaInfo cpuNumaInfo = new NumaInfo(nodeNumber, cpuIDs.ToArray());
							numaInfos.Add(cpuNumaInfo);
						}
					}

					// The buffer is freed only after the loop, because ReadEntryArray reads from
					// it while entries are parsed.
					Marshal.FreeHGlobal(outBuffer);
					// The summed package bit count is what becomes LogicalCoreCount.
					outCPUInfo = new CPUInfo(bitCount, groupCount,
											cpuCoreInfos.ToArray(), groupInfos.ToArray(),
											cacheInfos.ToArray(), numaInfos.ToArray());
					return true;
				}

				Marshal.FreeHGlobal(outBuffer);
				// Read right after the failed second call so that the logged code belongs to that
				// call.
				int win32Error = Marshal.GetLastWin32Error();
				Trace.WriteLine("CPUInformation.GetCPUInfos: Something went wrong! Win32 Error Code: " + win32Error);
			} catch (Exception e) {
				Trace.WriteLine("CPUInformation.GetCPUInfos:" + e);
			}
			
			// Reached when the second call fails or an exception is caught. The default CPUInfo
			// has zero counts and null arrays.
			outCPUInfo = new CPUInfo();
			return false;
		}

		/// <summary>
		/// Fetch amount of available CPU cores (logical cores, NOT PHYSICAL!)
		/// </summary>
		/// <returns>Amount of logical cores available. Returns "0" if cores could not be fetched.</returns>
		public static UInt32 GetCPUCount() {
			try {
				// ushort.MaxValue requests the count across all processor groups rather than for a
				// single group.
				return GetActiveProcessorCount(ushort.MaxValue);
			} catch (Exception e) {
				Trace.WriteLine("CPUInformation.GetCPUCount:" + e);
			}
			// Reached only when the native call throws.
			return 0;
		}

		/// <summary>
		/// Fetch amount of available CPU groups.
		/// </summary>
		/// <returns>Amount of CPU groups available. Returns "0" if cpu groups could not be fetched.</returns>
		public static UInt16 GetCPUGroupCount() {
			try {
				return GetActiveProcessorGroupCount();
			} catch (Exception e) {
				Trace.WriteLine("CPUInformation.GetCPUGroupCount:" + e);
			}
			// Reached only when the native call throws.
			return 0;
		}

		/// <summary>
		/// The native call fills two zeroed 8-byte unmanaged slots, and their values are copied to
		/// the out parameters. Both out values stay 0 on any failure.
		/// </summary>
		public static bool GetProcessAndSystemAffinityMasks(out long processAffinity, out long systemAffinity) {
			processAffinity = 0;
			systemAffinity = 0;

			try {
				UIntPtr curProcessHandle = GetCurrentProcess();
				IntPtr processAff = Marshal.AllocHGlobal(sizeof(Int64));
				IntPtr systemAff = Marshal.AllocHGlobal(sizeof(Int64));
				// Zeroing first means any bytes the call leaves unwritten read back as 0.
				Marshal.WriteInt64(processAff, 0);
				Marshal.WriteInt64(systemAff, 0);

				bool success = GetProcessAffinityMask(curProcessHandle, processAff, systemAff);
				if (success) {
					processAffinity = Marshal.ReadInt64(processAff);
					systemAffinity = Marshal.ReadInt64(systemAff);
				} else {
					int win32Error = Marshal.GetLastWin32Error();
					Trace.WriteLine("CPUInformation.GetProcessAndSystemAffinityMasks: Something went wrong! Win32 Error Code: " + win32Error);
				}

				// Both slots are freed after their values have been copied, on success and on
				// failure alike.
				Marshal.FreeHGlobal(processAff);
				Marshal.FreeHGlobal(systemAff);
				return success;
			} catch (Exception e) {
				Trace.WriteLine("CPUInformation.GetProcessAndSystemAffinityMasks:" + e);
			}
			return false;
		}

		/// <summary>
		/// Returns the same masks as binary text padded to the pointer width; a mask of 5 in a
		/// 64-bit process gives 61 zeros then 101. Both strings stay empty on failure.
		/// </summary>
		public static bool GetProcessAndSystemAffinityMasks(out string processAffinity, out string systemAffinity) {
			processAffinity = "";
			systemAffinity = "";

			if (GetProcessAndSystemAffinityMasks(out long procAff, out long sysAff)) {
				processAffinity = Convert.ToString(procAff, 2).PadLeft(UIntPtr.Size * 8, '0');
				systemAffinity = Convert.ToString(sysAff, 2).PadLeft(UIntPtr.Size * 8, '0');
				return true;
			}
			return false;
		}

		/// <summary>
		/// Converts both masks to ascending lists of set-bit indices in one pass over the pointer
		/// width; for example, a process mask of 0b0110 gives {1, 2}. On failure both arrays are
		/// empty, never null.
		/// </summary>
		public static bool GetProcessAndSystemAffinityMasks(out uint[] processAffinity, out uint[] systemAffinity) {
			if (GetProcessAndSystemAffinityMasks(out long procAff, out long sysAff)) {
				List<uint> procList = new List<uint>();
				List<uint> sysList = new List<uint>();

				// The masks are cast to unsigned so the right shift fills with zeros and a set top
				// bit is still reported.
				UInt64 procMask = (ulong)procAff;
				UInt64 sysMask = (ulong)sysAff;
				for (uint c = 0; c < UIntPtr.Size * 8; c++) {
					if ((procMask & 0b1) == 0b1) {
						procList.Add(c);
					}

					if ((sysMask & 0b1) == 0b1) {
						sysList.Add(c);
					}

					procMask >>= 1;
					sysMask >>= 1;
				}

				processAffinity = procList.ToArray();
				systemAffinity = sysList.ToArray();
				return true;
			}
			processAffinity = new uint[] { };
			systemAffinity = new uint[] { };
			return false;
		}

		/// <summary>
		/// Joins the elements' ToString results with ", " inside brackets: an empty array gives
		/// "[]" and {1, 2} gives "[1, 2]". A null array or a null element throws.
		/// </summary>
		public static string ArrayToString<T>(T[] array) {
			string text = "[";
			if (array.Length > 0) {
				text += array[0].ToString();
				for (int i = 1; i < array.Length; i++) {
					text += ", " + array[i].ToString();
				}
			}
			text += "]";
			return text;
		}
	}
}
