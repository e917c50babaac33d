/*
 * Drives a KNX device that fronts a DALI gateway, reading and writing its properties to commission
 * lights, assign devices to groups, read their state and switch or blink them. Instances are
 * cached per device address through GetInstance and torn down through the static Dispose methods.
 * Each public operation has the same shape: ThrowIfDisposed, then OpenAsync (take the operation
 * lock, connect the shared bus, open the device), then a private ...IntAsync worker, then
 * DeviceCloseAsync in a finally, with HandleException turning communication failures into
 * DaliException. Most commands are three-byte requests written to property 218. Long-running ones
 * are polled by reading that property back until byte 0 changes.
 */
using Knx.Bus.Common;
using Knx.Bus.Common.Exceptions;
using Knx.Falcon.Sdk;
using NLog;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.Services.Standalone.EtsManagement;
using JaldeMex.Omega.Services.Standalone.NetworkInterfaces;
using JaldeMex.Omega.UI.Dali.Controls;
using JaldeMex.Omega.UI.Dali.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace JaldeMex.Omega.UI.Dali.Knx
{
  public class DaliKnxHelper : IDisposable
  {
    readonly Logger logger = LogManager.GetCurrentClassLogger();
    bool _isDisposed;
    /// <summary>
    /// Registry of helpers keyed by the device address string. Every access locks the dictionary
    /// itself, so GetInstance returns the same helper for an address until Dispose(address) or
    /// DisposeAll removes it.
    /// </summary>
    private static Dictionary<string, DaliKnxHelper> helpers = new Dictionary<string, DaliKnxHelper>();
    /// <summary>
    /// Source of internalToken, which every public operation passes to OpenAsync, the workers and
    /// DeviceCloseAsync. A cancelled token ends the polling loops, makes Task.Delay throw, and
    /// keeps queued StartNew work from starting.
    /// </summary>
    readonly CancellationTokenSource internalTokenSource;
    private CancellationToken internalToken;
    /// <summary>
    /// The KNX individual address as given to GetInstance. DeviceOpenAsync converts it to an
    /// IndividualAddress each time it opens the device.
    /// </summary>
    private string address;

    /// <summary>
    /// Simple locking mechanism to avoid multiple Bus acquisition at once.
    /// </summary>
    private SemaphoreSlim semaphoreSlim;

    /// <summary>
    /// Simple locking mechanism to avoid multiple Device acquisition at once.
    /// </summary>
    private SemaphoreSlim semaphoreSlimDevice;
    /// <summary>
    /// Serializes whole SetSingleDeviceConfigurationAsync calls, so a second caller waits even
    /// before the disposal check.
    /// </summary>
    private SemaphoreSlim semaphoreSlimSetSingleDevice;

    /// <summary>
    /// Held from OpenAsync to DeviceCloseAsync, so one operation cannot close the device another
    /// is still using.
    /// </summary>
    private SemaphoreSlim semaphoreSlimOperation;
    /// <summary>
    /// Connection shared across operations. BusOpenAsync creates and connects it on first use and
    /// leaves it open afterwards. Only BusClose, reached from Dispose(bool), disconnects and drops
    /// it.
    /// </summary>
    protected Bus bus;

    /// <summary>
    /// Per-operation device handle. DeviceOpenAsync opens it, and DeviceCloseAsync or DeviceClose
    /// disposes and nulls it, so it is null between operations. Every property read and write goes
    /// through it.
    /// </summary>
    protected Device dev;

    /// <summary>
    /// Looks up or creates the helper under the dictionary lock. Concurrent callers with the same
    /// address therefore share one instance, one bus and one operation lock.
    /// </summary>
    public static DaliKnxHelper GetInstance(string address)
    {
      lock (helpers)
      {
        if (!helpers.ContainsKey(address))
        {
          helpers[address] = new DaliKnxHelper(address);
        }

        return helpers[address];
      }
    }

    /// <summary>
    /// Disposes and unregisters the helper for the address; an unknown address is ignored. A later
    /// GetInstance with the same address builds a fresh helper.
    /// </summary>
    public static void Dispose(string address)
    {
      lock (helpers)
      {
        if (helpers.ContainsKey(address))
        {
          helpers[address].Dispose();
          helpers.Remove(address);
        }
      }
    }

    public static void DisposeAll()
    {
      lock (helpers)
      {
        // Disposes each helper from a snapshot of the values, then empties the registry, all under
        // the same lock GetInstance uses.
        helpers.Values.ToList().ForEach(h => h.Dispose());
        helpers.Clear();
      }
    }

    /// <summary>
    /// Each semaphore starts with one free slot out of one, so each acts as a mutex. Instances are
    /// only created through GetInstance.
    /// </summary>
    private DaliKnxHelper(string address)
    {
      this.address = address;
      internalTokenSource = new CancellationTokenSource();
      internalToken = internalTokenSource.Token;
      semaphoreSlim = new SemaphoreSlim(1, 1);
      semaphoreSlimDevice = new SemaphoreSlim(1, 1);
      semaphoreSlimSetSingleDevice = new SemaphoreSlim(1, 1);
      semaphoreSlimOperation = new SemaphoreSlim(1, 1);
    }

    /// <summary>
    /// Makes sure a KNX interface is chosen before any bus exists, because BusOpenAsync reads
    /// InterfaceHelper.SelectedInterface when it first creates the bus.
    /// </summary>
    public async Task ConfigureInterface()
    {
      await GetOrInitialializeInterface().ConfigureAwait(false);
    }

    /// <summary>
    /// Sends the new-installation request (first byte 1) and waits up to 300 s for the gateway to
    /// finish; progress receives (finished, device count). The inner finally closes the device and
    /// releases the operation lock before the outer catch runs. ThrowIfDisposed sits outside the
    /// inner try, so a disposed helper never reaches DeviceCloseAsync and never releases a lock it
    /// did not take.
    /// </summary>
    public async Task NewInstallationAsync(byte objectIndex, Action<bool, int> progress)
    {
      try
      {
        // ObjectDisposedException derives from InvalidOperationException, so HandleException
        // rethrows it as a DaliException.
        ThrowIfDisposed();
        logger.Info($"NewInstallationAsync() started");

        try
        {
          await OpenAsync(internalToken).ConfigureAwait(false);
          await InstallationIntAsync(internalToken, DaliGatewayInitializeOptions.NewInstallation, objectIndex, progress).ConfigureAwait(false);
        }
        finally
        {
          // Runs even when OpenAsync failed after taking the operation lock, so the lock is
          // released on every path past that point.
          await DeviceCloseAsync(internalToken);
          logger.Info($"NewInstallationAsync() finished");
        }
      }
      catch (Exception ex)
      {
        HandleException(ex);
        // Reached only for exception types HandleException does not translate. The original
        // exception is rethrown with its stack intact.
        throw;
      }
    }

    /// <summary>
    /// Same flow as NewInstallationAsync, but the request's first byte is 2.
    /// </summary>
    public async Task PostInstallationAsync(byte objectIndex, Action<bool, int> progress)
    {
      try
      {
        ThrowIfDisposed();
        logger.Info($"PostInstallationAsync() started");

        try
        {
          await OpenAsync(internalToken).ConfigureAwait(false);
          await InstallationIntAsync(internalToken, DaliGatewayInitializeOptions.PostInstallation, objectIndex, progress).ConfigureAwait(false);
        }
        finally
        {
          await DeviceCloseAsync(internalToken);
          logger.Info($"PostInstallationAsync() finished");
        }
      }
      catch (Exception ex)
      {
        HandleException(ex);
        throw;
      }
    }

    /// <summary>
    /// Returns view models for the occupied slots of the gateway's device table. progress receives
    /// only the read percentage.
    /// </summary>
    public async Task<IEnumerable<DaliDeviceViewModel>> GetDeviceConfigurationAsync(byte objectIndex, DaliGatewayViewModel gateway, Action<int> progress = null)
    {
      try
      {
        ThrowIfDisposed();
        logger.Info($"GetDeviceConfigurationAsync() started");

        try
        {
          await OpenAsync(internalToken).ConfigureAwait(false);
          return await GetDeviceConfigurationIntAsync(internalToken, gateway, objectIndex, progress);
        }
        finally
        {
          await DeviceCloseAsync(internalToken);
          logger.Info($"GetDeviceConfigurationAsync() finished");
        }
      }
      catch (Exception ex)
      {
        HandleException(ex);
        throw;
      }
    }

    /// <summary>
    /// The per-method semaphore is released in the outermost finally, so it is freed even when
    /// HandleException throws a DaliException.
    /// </summary>
    public async Task SetSingleDeviceConfigurationAsync(byte objectIndex, byte device, byte? group)
    {
      await semaphoreSlimSetSingleDevice.WaitAsync();
      try
      {
        ThrowIfDisposed();
        logger.Info($"SetSingleDeviceConfigurationAsync() started");

        try
        {
          await OpenAsync(internalToken);
          await SetSingleDeviceConfigurationIntAsync(internalToken, objectIndex, device, group);
        }
        finally
        {
          await DeviceCloseAsync(internalToken);
          logger.Info($"SetSingleDeviceConfigurationAsync() finished");
        }

      }
      catch (Exception ex)
      {
        HandleException(ex);
        throw;
      }
      finally
      {
        semaphoreSlimSetSingleDevice.Release();
      }
    }

    /// <summary>
    /// Writes the full 64-entry group table built from the gateway's groups, then runs command 24
    /// and waits up to 60 s for it to finish.
    /// </summary>
    public async Task SetDeviceConfigurationAsync(DaliGatewayViewModel gateway, byte objectIndex, Action<ProgressModel> progress = null)
    {
      try
      {
        ThrowIfDisposed();
        logger.Info($"SetDeviceConfigurationAsync() started");

        try
        {
          await OpenAsync(internalToken).ConfigureAwait(false);
          await SetDeviceConfigurationIntAsync(internalToken, gateway, objectIndex, progress);
        }
        finally
        {
          await DeviceCloseAsync(internalToken);
          logger.Info($"SetDeviceConfigurationAsync() finished");
        }
      }
      catch (Exception ex)
      {
        HandleException(ex);
        throw;
      }
    }

    /// <summary>
    /// Updates failure and power state on the gateway's device view models in place; nothing is
    /// returned.
    /// </summary>
    public async Task GetDevicesStateAsync(byte objectIndex, DaliGatewayViewModel gateway, Action<ProgressModel> progress = null)
    {
      try
      {
        ThrowIfDisposed();
        logger.Info($"GetDevicesStateAsync() started");

        try
        {
          await OpenAsync(internalToken).ConfigureAwait(false);
          await GetDevicesStateIntAsync(internalToken, gateway, objectIndex, progress);
        }
        finally
        {
          await DeviceCloseAsync(internalToken);
          logger.Info($"GetDevicesStateAsync() finished");
        }
      }
      catch (Exception ex)
      {
        HandleException(ex);
        throw;
      }
    }

    /// <summary>
    /// Sends one level command to a single short address; no status polling follows.
    /// </summary>
    public async Task SetLightAsync(byte objectIndex, byte shortAddress, byte value, Action<ProgressModel> progress = null)
    {
      try
      {
        ThrowIfDisposed();
        logger.Info($"SetLightAsync() started");

        try
        {
          await OpenAsync(internalToken).ConfigureAwait(false);
          await SetLightIntAsync(internalToken, objectIndex, shortAddress, value, progress);
        }
        finally
        {
          await DeviceCloseAsync(internalToken);
          logger.Info($"SetLightAsync() finished");
        }
      }
      catch (Exception ex)
      {
        HandleException(ex);
        throw;
      }
    }

    /// <summary>
    /// Turns blinking on or off for one short address.
    /// </summary>
    public async Task SetLightBlinkingAsync(byte objectIndex, byte shortAddress, bool enabled, Action<ProgressModel> progress = null)
    {
      try
      {
        ThrowIfDisposed();
        logger.Info($"SetLightBlinkingAsync() started");

        try
        {
          await OpenAsync(internalToken).ConfigureAwait(false);
          await SetLightBlinkingIntAsync(internalToken, objectIndex, shortAddress, enabled, progress);
        }
        finally
        {
          await DeviceCloseAsync(internalToken);
          logger.Info($"SetLightBlinkingAsync() finished");
        }
      }
      catch (Exception ex)
      {
        HandleException(ex);
        throw;
      }
    }

    /// <summary>
    /// Switches a whole group fully on or off.
    /// </summary>
    public async Task SetLightGroupAsync(byte objectIndex, byte groupNumber, bool enabled, Action<ProgressModel> progress = null)
    {
      try
      {
        ThrowIfDisposed();
        logger.Info($"SetLightGroupAsync() started");

        try
        {
          await OpenAsync(internalToken).ConfigureAwait(false);
          await SetLightGroupIntAsync(internalToken, objectIndex, groupNumber, enabled, progress);
        }
        finally
        {
          await DeviceCloseAsync(internalToken);
          logger.Info($"SetLightGroupAsync() finished");
        }
      }
      catch (Exception ex)
      {
        HandleException(ex);
        throw;
      }
    }

    /// <summary>
    /// Turns blinking on or off for a group.
    /// </summary>
    public async Task SetLightGroupBlinkingAsync(byte objectIndex, byte groupNumber, bool enabled, Action<ProgressModel> progress = null)
    {
      try
      {
        ThrowIfDisposed();
        logger.Info($"SetLightGroupBlinkingAsync() started");

        try
        {
          await OpenAsync(internalToken).ConfigureAwait(false);
          await SetLightGroupBlinkingIntAsync(internalToken, objectIndex, groupNumber, enabled, progress);
        }
        finally
        {
          await DeviceCloseAsync(internalToken);
          logger.Info($"SetLightGroupBlinkingAsync() finished");
        }
      }
      catch (Exception ex)
      {
        HandleException(ex);
        throw;
      }
    }

    /// <summary>
    /// Disposing an instance directly leaves it in helpers, so GetInstance keeps returning it and
    /// its operations fail ThrowIfDisposed. Dispose(address) also removes it from the registry.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// First closes the device synchronously. For the listed communication, timeout and
    /// InvalidOperationException types it logs and throws a DaliException that wraps the original.
    /// For any other type it returns, and the caller's throw rethrows the original unchanged. That
    /// covers TaskCanceledException from cancelled delays and IndexOutOfRangeException.
    /// </summary>
    private void HandleException(Exception ex)
    {
      DeviceClose();
      if (ex is SocketException || ex is InvalidOperationException || ex is global::Knx.Bus.Common.Exceptions.ConnectorException || ex is CommunicationException || ex is ConnectionException || ex is NoResponseReceivedException || ex is global::Knx.Bus.Common.Exceptions.InvalidTelegramException || ex is VerifyDataMismatchException || ex is TimeoutException)
      {
        logger.Error(ex);
        throw new DaliException(ex.Message, ex);
      }
    }


    /// <summary>
    /// Runs the synchronous dev.WriteProperty on a pool task; the token only stops the task from
    /// starting. Element size is data.Length / count. A three-byte request with count 1 gives 3, so
    /// Generic03. The 128-byte group table with count 64 gives 2, so Generic02. A count of 0 throws
    /// DivideByZeroException before the switch.
    /// </summary>
    private async Task WritePropertyAsync(byte objectIndex, byte propertyId, ushort startIndex, ushort count, byte[] data, bool verify, Action<ProgressModel> progress, CancellationToken token)
    {
      await Task.Factory.StartNew(() =>
      {
        PropertyDataType propertyDataType = PropertyDataType.Control;

        switch (data.Length / count)
        {
          case 2:
            propertyDataType = PropertyDataType.Generic02;
            break;
          case 3:
            propertyDataType = PropertyDataType.Generic03;
            break;
          default:
            throw new InvalidOperationException("Invalid element size!");
        }

        // Each progress report from the write becomes a ProgressModel with the whole-number
        // percentage and the completed flag.
        logger.Info($"dev.WritePropertyValueAsync(objectIndex={objectIndex}, propertyId={propertyId}, dataType={propertyDataType} startIndex={startIndex}, count={count}, data.Length={data.Length}, verify={verify}, writePropertyProgress)");
        dev.WriteProperty(objectIndex, propertyId, propertyDataType, startIndex, count, data, verify, (p) =>
        {
          logger.Info($"WriteProperty current={p.Current}, %={p.Percentage}, CanBeCanceled={p.CanBeCanceled}");
          progress?.Invoke(new ProgressModel((int)p.Percentage, p.IsCompleted));
        });
      }, token);
    }

    /// <summary>
    /// elementSize picks the data type: 3 for the property-218 status, 4 for device-table records
    /// and 5 for state records. Callers slice the returned bytes by that same size.
    /// </summary>
    private async Task<byte[]> ReadPropertyAsync(byte objectIndex, byte propertyId, ushort startIndex, ushort count, ushort elementSize, Action<ProgressModel> progress, CancellationToken token)
    {
      return await Task<byte[]>.Factory.StartNew(() =>
      {
        PropertyDataType propertyDataType = PropertyDataType.Control;

        switch (elementSize)
        {
          case 3:
            propertyDataType = PropertyDataType.Generic03;
            break;
          case 4:
            propertyDataType = PropertyDataType.Generic04;
            break;
          case 5:
            propertyDataType = PropertyDataType.Generic05;
            break;
          default:
            throw new InvalidOperationException("Invalid element size!");
        }

        logger.Info($"dev.ReadProperty(objectIndex={objectIndex}, propertyId={propertyId}, dataType={propertyDataType}, startIndex={startIndex}, count={count}, readPropertyProgress)");
        return dev.ReadProperty(objectIndex, propertyId, propertyDataType, startIndex, count, (p) =>
        {
          logger.Info($"readProperty current={p.Current}, %={p.Percentage}, CanBeCanceled={p.CanBeCanceled}");
          progress?.Invoke(new ProgressModel((int)p.Percentage, p.IsCompleted));
        });
      }, token);
    }

    private async Task<int> InstallationIntAsync(CancellationToken token, DaliGatewayInitializeOptions options, byte objectIndex, Action<bool, int> progress)
    {
      // An option other than these two skips the write and only polls.
      switch (options)
      {
        case DaliGatewayInitializeOptions.NewInstallation:
          // Progress from the write itself is not forwarded; the caller only hears (false, 0)
          // while it runs.
          await WritePropertyAsync(objectIndex, 218, 1, 1, new byte[] { 1, 0, 0 }, true, (p) => progress?.Invoke(false, 0), token).ConfigureAwait(false);
          break;
        case DaliGatewayInitializeOptions.PostInstallation:
          await WritePropertyAsync(objectIndex, 218, 1, 1, new byte[] { 2, 0, 0 }, true, (p) => progress?.Invoke(false, 0), token).ConfigureAwait(false);
          break;
      }
      
      // The 300 s budget is measured from here, so it covers the polls but not the write above.
      DateTime start = DateTime.Now;
      byte[] received = await ReadPropertyAsync(objectIndex, 218, 1, 1, 3, null, token).ConfigureAwait(false);
      // Example: a first read of {0, 12, x} reports (true, 12), skips the loop and returns 12.
      progress?.Invoke(received[0] == 0, received[1]);

      // Polling continues while byte 0 still holds the running command (1 or 2).
      while (received[0] != 0 && !token.IsCancellationRequested)
      {
        if (DateTime.Now - start > TimeSpan.FromSeconds(300))
          throw new TimeoutException("DALI gateway timed out!");

        // The delay throws TaskCanceledException if the token is cancelled while waiting. A
        // cancellation seen by the loop condition instead ends the loop and returns the last
        // reported count.
        await Task.Delay(1000, token);

        received = await ReadPropertyAsync(objectIndex, 218, 1, 1, 3, null, token).ConfigureAwait(false);
        progress?.Invoke(received[0] == 0, received[1]);
        logger.Info($"{received[1]} device(s) found");
      }

      return received[1];
    }

    private async Task<IEnumerable<DaliDeviceViewModel>> GetDeviceConfigurationIntAsync(CancellationToken token, DaliGatewayViewModel gateway, byte objectIndex, Action<int> progress = null)
    {
      List<DaliDeviceViewModel> result = new List<DaliDeviceViewModel>();
      // Reads 64 four-byte records starting at element 1 of property 203. Record d is slot d:
      // type, subtype, association, index.
      byte[] data = await ReadPropertyAsync(objectIndex, 203, 1, 64, 4, (p) => progress?.Invoke(p.Percentage), token);

      for (byte d = 0; d < data.Length / 4; d++)
      {
        var knxDeviceType = data[d * 4];
        var knxDeviceSubType = data[d * 4 + 1];
        var knxDeviceAssociation = data[d * 4 + 2];
        var knxDeviceIndex = data[(d * 4) + 3];

        // An association byte of 255 marks an empty slot, which is skipped.
        if (knxDeviceAssociation != 255)
        {
          logger.Info($"Device Type: {knxDeviceType}, SubType: {knxDeviceSubType}, Association: {knxDeviceAssociation}, Index: {knxDeviceIndex}");

          byte shortAddress = 0;
          // Example: slot 5 holding {t, s, 3, 255} gives short address 5, while {t, s, 3, 9} gives
          // 9.
          if (knxDeviceIndex != 255)
          {
            shortAddress = knxDeviceIndex;
          }
          else
          {
            shortAddress = d;
          }

          result.Add(new DaliDeviceViewModel(gateway, objectIndex, shortAddress, knxDeviceType, knxDeviceSubType, knxDeviceAssociation));
        }
      }

      return result;
    }

    private async Task SetSingleDeviceConfigurationIntAsync(CancellationToken token, byte objectIndex, byte device, byte? group)
    {
      // The third byte is the group, or 0x20 when group is null. SetDeviceConfigurationIntAsync
      // writes the same 0x20 for ungrouped devices.
      byte[] request = new byte[]
      {
        0x05,
        device,
        group == null ? (byte)0x20 : group.Value
      };

      await WritePropertyAsync(objectIndex, 218, 1, 1, request, true, null, token);

      // The first status read comes half a second after the write, and the 15 s budget starts
      // after that wait.
      await Task.Delay(500, token);
      DateTime start = DateTime.Now;
      byte[] received = await ReadPropertyAsync(objectIndex, 218, 1, 1, 3, null, token);
      Console.WriteLine($"data[0]={received[0]}, data[1]={received[1]}, data[2]={received[2]}");

      // Polls while byte 0 still echoes 0x05. Any other value ends the loop, and the returned
      // bytes are only printed to the console.
      while (received[0] == 0x05 && !token.IsCancellationRequested)
      {
        if (DateTime.Now - start > TimeSpan.FromSeconds(15))
          throw new TimeoutException("DALI gateway timed out!");

        await Task.Delay(1000, token);

        received = await ReadPropertyAsync(objectIndex, 218, 1, 1, 3, null, token);
        Console.WriteLine($"data[0]={received[0]}, data[1]={received[1]}, data[2]={received[2]}");
      }
    }

    private async Task SetDeviceConfigurationIntAsync(CancellationToken token, DaliGatewayViewModel gateway, byte objectIndex, Action<ProgressModel> progress = null)
    {
      // Builds 64 two-byte entries of [short address, group], with 0x20 as the default group. For
      // example, entry 7 starts as {7, 0x20}.
      byte[] data = new byte[64 * 2];
      for (byte i = 0; i < data.Length / 2; i++)
      {
        data[(i * 2)] = i;
        data[(i * 2) + 1] = 0x20;
      }

      foreach (var group in gateway.DaliGatewayDeviceGroups)
      {
        foreach (var device in group.DevicesConnected)
        {
          // A device with short address 7 in group 3 sets data[15] to 3. If a device is listed in
          // several groups, the last group iterated wins. A short address of 64 or more falls
          // outside the array and throws IndexOutOfRangeException.
          data[(device.ShortAddress * 2) + 1] = group.Id;
        }
      }
      // The table is written and verified before command 24 is sent to property 218.
      await WritePropertyAsync(objectIndex, 224, 1, 64, data, true, progress, token);

      var request = new byte[]
      {
        24, //InitialiseFunction24Index
        0,
        0
      };

      await WritePropertyAsync(objectIndex, 218, 1, 1, request, true, null, token);

      DateTime start = DateTime.Now;
      byte[] received = await ReadPropertyAsync(objectIndex, 218, 1, 1, 3, null, token);
      Console.WriteLine($"data[0]={received[0]}, data[1]={received[1]}, data[2]={received[2]}");

      // Polls until byte 0 stops echoing 24, or throws TimeoutException once 60 s have passed.
      while (received[0] == 24 && !token.IsCancellationRequested)
      {
        if (DateTime.Now - start > TimeSpan.FromSeconds(60))
          throw new TimeoutException("DALI gateway timed out!");

        await Task.Delay(1000, token);

        received = await ReadPropertyAsync(objectIndex, 218, 1, 1, 3, null, token);
        Console.WriteLine($"data[0]={received[0]}, data[1]={received[1]}, data[2]={received[2]}");
      }
    }

    private async Task GetDevicesStateIntAsync(CancellationToken token, DaliGatewayViewModel gateway, byte objectIndex, Action<ProgressModel> progress = null)
    {
      var devices = gateway.GetDevices();

      foreach (var device in devices)
      {
        // Only devices on this object index are flagged as loading. The flag is cleared below only
        // for devices whose short address falls inside the read range.
        if (device.ObjectIndex == objectIndex)
          device.IsLoading = true;
      }

      // The range is taken over all returned devices, whatever their ObjectIndex. It is null when
      // no device has a short address in 0..63; then nothing is read and the flags set above stay
      // true.
      var result = GetMinMaxShortAddress(devices);

      if (result != null)
      {
        var min = result.Item1;
        var max = result.Item2;
        // Element 1 holds short address 0, as in the device-table read, hence min + 1. Example:
        // min 2 and max 9 read elements 3 to 10, which is eight 5-byte records, and record i
        // belongs to short address 2 + i.
        byte[] data = await ReadPropertyAsync(objectIndex, 205, (ushort)(min + 1), (ushort)(max - min + 1), 5, progress, token);

        for (int i = 0; i < data.Length / 5; i++)
        {
          // Addresses inside the range with no view model are skipped. Only bytes 1 and 3 of each
          // record are used.
          var d = devices.FirstOrDefault(device => device.ShortAddress == min + i);
          if (d != null)
          {
            var failure = data[(i * 5) + 1];
            var light = data[(i * 5) + 3];

            d.FailureState = GetFailureState(failure);
            d.PowerState = GetPowerState(light);
            d.BlinkingState = GetBlinkingState();
            d.IsLoading = false;
          }
        }
      }
    }

    /// <summary>
    /// Bits are tested lowest first, so only one failure is reported: 0x06 has bits 1 and 2 set and
    /// yields ECGFailure. Bits above bit 3 are ignored.
    /// </summary>
    internal static DaliDeviceFailureState GetFailureState(byte byte1)
    {
      if ((byte1 & 1) == 1)
        return DaliDeviceFailureState.LampFailure;

      if ((byte1 & 2) == 2)
        return DaliDeviceFailureState.ECGFailure;

      if ((byte1 & 4) == 4)
        return DaliDeviceFailureState.ConverterFailure;

      if ((byte1 & 8) == 8)
        return DaliDeviceFailureState.LifetimeExceeded;

      return DaliDeviceFailureState.None;
    }

    /// <summary>
    /// Only 0x00 and 0xFF map to Off and On. Any level in between, such as 0x80, gives None.
    /// </summary>
    internal static DaliDevicePowerState GetPowerState(byte byte3)
    {
      switch (byte3)
      {
        case 0x00:
          return DaliDevicePowerState.Off;
        case 0xFF:
          return DaliDevicePowerState.On;
        default:
          return DaliDevicePowerState.None;
      }
    }

    internal static DaliDeviceBlinkingState GetBlinkingState()
    {
      return DaliDeviceBlinkingState.Off;
    }

    /// <summary>
    /// Scans addresses 0 to 63 in ascending order: the first hit becomes min and the last becomes
    /// max. Example: devices at {12, 3, 40} give (3, 40). Addresses outside 0..63 are ignored, and
    /// the result is null when none is found.
    /// </summary>
    internal static Tuple<int, int> GetMinMaxShortAddress(List<DaliDeviceViewModel> devices)
    {
      int min = -1;
      int max = -1;

      for (int index = 0; index < 64; index++)
      {
        if (devices.Exists(d => d.ShortAddress == index))
        {
          if (min == -1)
            min = index;
          max = index;
        }
      }

      if (min != -1 && max != -1)
        return new Tuple<int, int>(min, max);
      return null;
    }

    private async Task SetLightIntAsync(CancellationToken token, byte objectIndex, byte shortAddress, byte value, Action<ProgressModel> progress = null)
    {
      // The request is command 11, the target short address and the level byte.
      var request = new byte[]
      {
        11,
        shortAddress,
        value
      };

      await WritePropertyAsync(objectIndex, 218, 1, 1, request, true, progress, token);
    }

    private async Task SetLightBlinkingIntAsync(CancellationToken token, byte objectIndex, byte shortAddress, bool enabled, Action<ProgressModel> progress = null)
    {
      byte[] request;

      // Command 0x04 with the short address merged into the second byte: flag 0x40 enables
      // blinking and 0x80 disables it. Address 5 gives 0x45 or 0x85. Addresses 0..63 fit below
      // 0x40, so they never overlap the flags.
      if (enabled)
      {
        request = new byte[]
        {
          0x04,
          (byte)(0x40 | shortAddress),
          0x00
        };
      }
      else
      {
        request = new byte[]
        {
          0x04,
          (byte)(0x80 | shortAddress),
          0x00
        };
      }

      await WritePropertyAsync(objectIndex, 218, 1, 1, request, true, progress, token);
    }

    private async Task SetLightGroupIntAsync(CancellationToken token, byte objectIndex, byte groupNumber, bool enabled, Action<ProgressModel> progress = null)
    {
      byte[] request;

      // Command 0x08 with the group number, and a third byte of 0xFF for on or 0x00 for off.
      if (enabled)
      {
        request = new byte[]
        {
          0x08,
          groupNumber,
          byte.MaxValue
        };
      }
      else
      {
        request = new byte[]
        {
          0x08,
          groupNumber,
          byte.MinValue
        };
      }

      await WritePropertyAsync(objectIndex, 218, 1, 1, request, true, progress, token);
    }

    private async Task SetLightGroupBlinkingIntAsync(CancellationToken token, byte objectIndex, byte groupNumber, bool enabled, Action<ProgressModel> progress = null)
    {
      byte[] request;

      // Uses the same 0x04 command as single-device blinking, but the group number goes in
      // unmodified and on or off is carried in the third byte.
      if (enabled)
      {
        request = new byte[]
        {
          0x04,
          groupNumber,
          byte.MaxValue
        };
      }
      else
      {
        request = new byte[]
        {
          0x04,
          groupNumber,
          byte.MinValue
        };
      }

      await WritePropertyAsync(objectIndex, 218, 1, 1, request, true, progress, token);
    }

    private async Task GetOrInitialializeInterface()
    {
      DisplayConnectionInterface interfaceToSelect = InterfaceHelper.SelectedInterface;

      using (new WaitCursor())
      {
        // ETS processes are ended on every call, even when an interface is already chosen.
        EtsManager.Instance.KillAllETSProcesses();

        // An earlier selection is kept. The early return still disposes the wait cursor.
        if (interfaceToSelect != null)
        {
          return;
        }

        // Automatic selection runs on a pool task. Without ConfigureAwait(false), the continuation
        // resumes on the caller's context, which ShowInterfaceSelectionModal needs when called
        // from the UI thread.
        interfaceToSelect = await Task.Factory.StartNew(InterfaceHelper.SelectInterface, internalToken);

        InterfaceHelper.SelectedInterface = interfaceToSelect;
      }

      // The user is asked only when automatic selection found nothing. Cancel becomes
      // OperationCanceledException; any other result returns, even if no interface was stored.
      if (interfaceToSelect == null && ShowInterfaceSelectionModal() == DialogButtonResult.Cancel)
      {
        throw new System.OperationCanceledException();
      }
    }

    private static DialogButtonResult ShowInterfaceSelectionModal()
    {
      InterfaceModal content = new InterfaceModal();
      var modal = new ModalDialogWindow(Application.Current.MainWindow, content, true, Resources_Panel.titleSelectInterface, DialogButtons.OK, DialogIcon.Confirmation, string.Empty, string.Empty, true, true, false);
      // A button click in the view model closes the modal, after which its DialogResult is read.
      content.interfaceModalViewModel.OnButtonClicked += modal.OnRequestClose;
      modal.ShowDialog(true);

      DialogButtonResult dialogButtonResult = content.interfaceModalViewModel.DialogResult;
      // The selection is stored when the dialog returns OK or the picker's Next.
      if (dialogButtonResult == DialogButtonResult.OK || dialogButtonResult == DialogButtonResult.Next)
        InterfaceHelper.SelectedInterface = content.interfaceModalViewModel.SelectedInterface;

      return dialogButtonResult;
    }

    private async Task OpenAsync(CancellationToken token)
    {
      // Held until DeviceCloseAsync, which each public operation calls in a finally. The two must
      // pair one to one, because DeviceClose does not release this lock.
      await semaphoreSlimOperation.WaitAsync().ConfigureAwait(false);
      await BusOpenAsync(token).ConfigureAwait(false);
      await DeviceOpenAsync(token).ConfigureAwait(false);
    }

    private async Task DeviceOpenAsync(CancellationToken token)
    {
      semaphoreSlimDevice.Wait();
      try
      {
        await Task.Factory.StartNew(() =>
        {
          // An already open device is reused. Otherwise the address string is converted to an
          // IndividualAddress and the device is opened in BusMonitor mode.
          if (dev == null)
          {
            var ia = (global::Knx.Bus.Common.IndividualAddress)address;
            dev = bus.OpenDevice(ia, ConnectionModes.BusMonitor);
          }
        }, token);
      }
      catch (Exception ex)
      {
        logger.Error(ex);
        throw;
      }
      finally
      {
        semaphoreSlimDevice.Release();
      }
    }

    /// <summary>
    /// Synchronous close used by HandleException and Dispose(bool). Unlike DeviceCloseAsync it
    /// leaves the operation lock alone, so calling it after DeviceCloseAsync has run releases
    /// nothing twice.
    /// </summary>
    private void DeviceClose()
    {
      semaphoreSlimDevice.Wait();
      try
      {
        if (dev != null)
        {
          dev.Dispose();
          dev = null;
        }
      }
      finally
      {
        semaphoreSlimDevice.Release();
      }
    }

    private async Task DeviceCloseAsync(CancellationToken token)
    {
      semaphoreSlimDevice.Wait();
      try
      {
        await Task.Factory.StartNew(() =>
        {
          if (dev != null)
          {
            dev.Dispose();
            dev = null;
          }
        }, token);
      }
      finally
      {
        semaphoreSlimDevice.Release();
        // Releasing here ends the section OpenAsync started and lets the next waiting operation
        // proceed.
        semaphoreSlimOperation.Release();
      }
    }

    private void BusOpen()
    {
      semaphoreSlim.Wait();
      try
      {
        if (bus == null)
        {
          DisplayConnectionInterface selected = InterfaceHelper.SelectedInterface;
          bus = InterfaceHelper.GetBusFromInterface(selected);
        }

        if (!bus.IsConnected)
        {
          bus.Connect();
        }
      }
      finally
      {
        semaphoreSlim.Release();
      }
    }

    /// <summary>
    /// Builds the bus from the selected interface on first use and reconnects it whenever it is not
    /// connected. The bus object is kept across operations.
    /// </summary>
    private async Task BusOpenAsync(CancellationToken token)
    {
      semaphoreSlim.Wait();
      try
      {
        await Task.Factory.StartNew(() =>
        {
          if (bus == null)
          {
            DisplayConnectionInterface selected = InterfaceHelper.SelectedInterface;
            bus = InterfaceHelper.GetBusFromInterface(selected);
          }

          if (!bus.IsConnected)
          {
            bus.Connect();
          }
        }, token);
      }
      finally
      {
        semaphoreSlim.Release();
      }
    }

    /// <summary>
    /// Called only from Dispose(bool), after the device opened on this bus has been closed.
    /// </summary>
    private void BusClose()
    {
      semaphoreSlim.Wait();
      try
      {
        if (bus != null)
        {
          bus.Disconnect();
          bus.Dispose();
          bus = null;
        }
      }
      finally
      {
        semaphoreSlim.Release();
      }
    }

    private void ThrowIfDisposed()
    {
      if (_isDisposed)
      {
        throw new ObjectDisposedException("DaliKnxHelper");
      }
    }

    /// <summary>
    /// A second call returns at once. The device is closed before the bus it was opened on. The
    /// flag is set even when disposing is false.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (_isDisposed == true)
        return;

      if (disposing)
      {
        logger.Info($"Dispose() address={address}");
        DeviceClose();
        BusClose();
        semaphoreSlimSetSingleDevice.Dispose();
        this.internalTokenSource.Dispose();
        logger.Info($"Dispose() address={address} done");
      }

      _isDisposed = true;
    }
  }
}
