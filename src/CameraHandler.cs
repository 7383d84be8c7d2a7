using System;
using System.Collections.Generic;

namespace ASCOM.RenlaBex
{
    /// <summary>
    /// Keeps the open cameras, one entry per camera id, shared by its users: the camera driver
    /// and the filter wheel. The two bools of each call say which of them asks.
    /// </summary>
    public static class CameraHandler
    {
        class CameraEntry
        {
            public uint Id;
            public ulong Handle;
            public CDriverCCDandETH Driver;
            public bool CameraUser;
            public bool WheelUser;
            public short FilterPosition;
        }

        static List<CameraEntry> Cameras = new List<CameraEntry>();

        public static uint GetFirstCamera(bool Camera, bool Wheel)
        {
            uint FirstId = 0;
            // Kept in a local, and alive until Enumerate returns
            CDriverCCDandETH.EnumCallBack CallBack = delegate(uint Id) { if (FirstId == 0) FirstId = Id; };
            CDriverCCDandETH.Enumerate(CallBack);
            GC.KeepAlive(CallBack);
            return FirstId;
        }

        public static bool ConnectCamera(uint Id, bool Camera, bool Wheel)
        {
            int Index;
            FindId(Id, out Index);
            if (Index < 0)
            {
                CDriverCCDandETH Driver = new CDriverCCDandETH();
                ulong Handle = Driver._Initialize2(Id);
                if (Handle == 0) return false;
                Cameras.Add(new CameraEntry() { Id = Id, Handle = Handle, Driver = Driver });
                Index = Cameras.Count - 1;
            }
            Cameras[Index].CameraUser |= Camera;
            Cameras[Index].WheelUser |= Wheel;
            return true;
        }

        public static void DisconnectCamera(uint Id, bool Camera, bool Wheel)
        {
            int Index;
            FindId(Id, out Index);
            if (Index < 0) return;
            CameraEntry Entry = Cameras[Index];
            if (Camera) Entry.CameraUser = false;
            if (Wheel) Entry.WheelUser = false;
            // The last user gone releases the camera
            if (!Entry.CameraUser && !Entry.WheelUser)
            {
                Entry.Driver._Release(Entry.Handle);
                Cameras.RemoveAt(Index);
            }
        }

        public static ulong GetCameraHandle(uint Id)
        {
            int Index;
            FindId(Id, out Index);
            return Index < 0 ? ulong.MaxValue : Cameras[Index].Handle;
        }

        public static CDriverCCDandETH GetCameraDriver(uint Id)
        {
            int Index;
            return FindId(Id, out Index);
        }

        public static CDriverCCDandETH FindId(uint Id, out int Index)
        {
            Index = Cameras.FindIndex(Entry => Entry.Id == Id);
            return Index < 0 ? null : Cameras[Index].Driver;
        }

        public static void SetFilterWheel(uint Id, short Position)
        {
            int Index;
            FindId(Id, out Index);
            if (Index >= 0) Cameras[Index].FilterPosition = Position;
        }
    }
}
