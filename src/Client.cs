/*
 * Abstract base for a network client that wraps the single active NetworkWorker. On the first
 * Connect it subscribes to the worker's events, so Send, the ping methods and setting
 * ProcessEvents need Connect to have been called. Received queues are drained in order into
 * OnReceived, which raises ErrorReceived for negative error codes. When processing is switched
 * off, incoming queues are ignored here. When it is switched back on, cached player info is
 * replayed first and then the worker's pending Incoming queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class Client
{
	private bool _processEvents = true;
	private NetworkWorker _worker;

	protected Client()
	{
	}

	public event Action<ClientGameEvent> ErrorReceived;

	public virtual bool Connect(string host, int port = 12530, int recvTimeout = 2000)
	{
		// Subscribes only once, so calling Connect again does not add duplicate handlers.
		if (_worker == null)
		{
			// Single throws unless exactly one active NetworkWorker exists.
			_worker = NGUITools.FindActive<NetworkWorker>().Single();
			_worker.EventsReceived += WorkerOnEventReceived;
			_worker.ConnectionLost += WorkerOnConnectionLost;
			_worker.Reconnected += WorkerOnReconnected;
		}

		// Returns true as soon as the worker has been asked to connect; it does not report whether
		// the connection succeeded.
		_worker.Connect(host, port, recvTimeout, 2000);
		return true;
	}

	public virtual void Disconnect()
	{
		if (_worker != null)
		{
			_worker.Disconnect();
		}
	}

	public virtual void HardDisconnect()
	{
		if (_worker != null)
		{
			_worker.HardDisconnect(false);
		}
	}

	private void WorkerOnEventReceived(Queue<ClientGameEvent> clientGameEvents)
	{
		// While processing is off, incoming queues are skipped here.
		if (!_processEvents || clientGameEvents == null)
		{
			return;
		}

		while (clientGameEvents.Count > 0)
		{
			OnReceived(clientGameEvents.Dequeue());
		}
	}

	protected abstract void WorkerOnConnectionLost();

	protected abstract void WorkerOnReconnected();

	public void Send(ClientGameEvent @event)
	{
		_worker.Send(@event);
	}

	public bool IsConnected
	{
		get
		{
			return _worker != null && _worker.IsConnected;
		}
	}

	public bool ProcessEvents
	{
		get
		{
			return _processEvents;
		}
		set
		{
			_processEvents = value;
			_worker.ProcessEvents = value;

			if (_processEvents)
			{
				// Cached player infos are delivered first as one PlayersInfoEvent. The cache is
				// then cleared so it is not replayed twice.
				if (_worker.PlayerInfos != null)
				{
					OnReceived(new PlayersInfoEvent(_worker.PlayerInfos.Values.ToList()));
				}

				_worker.PlayerInfos = null;
				WorkerOnEventReceived(_worker.Incoming);
			}
		}
	}

	protected virtual void OnReceived(ClientGameEvent @event)
	{
		// Only a negative error code raises ErrorReceived. Zero and positive codes pass through
		// without it.
		if (@event.GetError() < 0)
		{
			DoErrorReceived(@event);
		}
	}

	private void DoErrorReceived(ClientGameEvent ev)
	{
		if (ErrorReceived != null)
		{
			ErrorReceived(ev);
		}
	}

	public void StartPing()
	{
		_worker.StartPing();
	}

	public void StopPing()
	{
		_worker.StopPing();
	}
}
