/*
 * Bundles a socket with its creation time, last access time and a tag string.
 */
using System;
using System.Net.Sockets;

namespace prileVex.Helper
{
  internal struct Client
  {
    public Socket clientSocket;
    public DateTime buildTime;
    public DateTime lastAccessTime;
    public string clientTag;
  }
}
