// Stand-in for the game server's client SDK: coupon requests, item-grant invoices and the code-card scanner components (no camera here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RainierClientSDK.source.Outfitting
{
    public class VerifyCouponsRequest
    {
        public string locale;
        public List<string> couponCodes = new List<string>();
    }

    public class RedeemCouponsRequest
    {
        public string locale;
        public List<string> couponCodes = new List<string>();
    }

    public class ItemGrantInvoiceItem
    {
        public long hi;
        public long lo;
        public int quantity;
    }

    public class ItemGrantInvoiceCurrency
    {
        public string name;
        public long quantity;
    }

    public class ItemGrantInvoiceDetails
    {
        public List<ItemGrantInvoiceItem> grantInventoryItems = new List<ItemGrantInvoiceItem>();
        public List<ItemGrantInvoiceCurrency> grantCurrency = new List<ItemGrantInvoiceCurrency>();
        public List<string> createdCollections = new List<string>();
    }

    public class ItemGrantInvoiceInfo
    {
        public ItemGrantInvoiceDetails details = new ItemGrantInvoiceDetails();

        public ItemGrantInvoiceDetails GetInvoiceDetails() => details;
    }

    // The scanner's camera: this machine has none, so playing fails with NoCamerasFound.
    public class DeviceCameraController : MonoBehaviour
    {
        public enum CameraFailReason
        {
            NoCamerasFound,
            NoStartingPermissions
        }

        public Action<DeviceCameraController, CameraFailReason> onCameraFailedToPlay;
        public bool isPlaying { get; private set; }

        public void ToggleScanner()
        {
            isPlaying = false;
            onCameraFailedToPlay?.Invoke(this, CameraFailReason.NoCamerasFound);
        }

        public void StopWork()
        {
            isPlaying = false;
        }
    }

    public class QRCodeDecodeController : MonoBehaviour
    {
        public void Reset()
        {
        }

        public void StopWork()
        {
        }
    }
}
