/* Stand-in for ProductLevels.dll, the product's native licensing module, which talks to licence servers
   and USB keys and is not part of this project. It answers as a licence server that says no: activation,
   deactivation, check-out and check-in always refuse, and re-reading the licences or scanning the servers
   finds nothing new, leaving the host's block as the host wrote it. */

int UpdateLicenceInfo(void *licenseClassHandle)
{
    (void)licenseClassHandle;
    return 0;
}

int ScanServers(void *licenseClassHandle)
{
    (void)licenseClassHandle;
    return 0;
}

int ActivateCB(void *licenseHandle, int licenseId, const void *password)
{
    (void)licenseHandle; (void)licenseId; (void)password;
    return 0;
}

int DeactivateCB(void *licenseHandle)
{
    (void)licenseHandle;
    return 0;
}

int CheckoutSOLOCB(void *licenseHandle)
{
    (void)licenseHandle;
    return 0;
}

int CheckinSOLOCB(void *licenseHandle)
{
    (void)licenseHandle;
    return 0;
}
