using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarroVik;
using Qiniu;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// A cloud upload to Qiniu sends each block with mkblk and its further chunks with bput at the
    /// offsets the server reports, and makes the file from the blocks' last contexts in order: the
    /// file the server puts together must be the file on disk.
    /// </summary>
    public class QiniuClientTests
    {
        [Fact]
        public void FileIsSentInBlocksAndChunksAndMadeFromTheBlocksContexts()
        {
            byte[] content = Enumerable.Range(0, 20).Select(i => (byte)(i * 7)).ToArray();
            string file = Path.Combine(Path.GetTempPath(), "garrovik-qiniu-" + Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(file, content);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string host = "http://127.0.0.1:" + port;
            var http = new HttpListener();
            http.Prefixes.Add(host + "/");
            http.Start();

            var parts = new Dictionary<string, MemoryStream>();
            byte[] madeFile = null;
            string madeKey = null;
            int next = 0;
            var server = new Thread(() =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = http.GetContext(); } catch { return; }
                    byte[] body;
                    using (var ms = new MemoryStream()) { ctx.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
                    string[] path = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
                    string reply;
                    int status = 200;
                    if (ctx.Request.Headers["Authorization"] != "UpToken tok")
                    {
                        status = 401;
                        reply = "{\"error\":\"bad token\"}";
                    }
                    else if (path[0] == "mkblk")
                    {
                        var block = new MemoryStream();
                        block.Write(body, 0, body.Length);
                        string c = "c" + next++;
                        parts[c] = block;
                        reply = string.Format("{{\"ctx\":\"{0}\",\"checksum\":\"s\",\"crc32\":12,\"offset\":{1},\"host\":\"{2}\"}}", c, block.Length, host);
                    }
                    else if (path[0] == "bput" && parts.ContainsKey(path[1]) && parts[path[1]].Length == long.Parse(path[2]))
                    {
                        var block = parts[path[1]];
                        block.Write(body, 0, body.Length);
                        string c = "c" + next++;
                        parts[c] = block;
                        reply = string.Format("{{\"ctx\":\"{0}\",\"checksum\":\"s\",\"crc32\":12,\"offset\":{1},\"host\":\"{2}\"}}", c, block.Length, host);
                    }
                    else if (path[0] == "mkfile")
                    {
                        madeKey = Encoding.UTF8.GetString(Convert.FromBase64String(path[3].Replace('-', '+').Replace('_', '/')));
                        madeFile = Encoding.UTF8.GetString(body).Split(',').SelectMany(c => parts[c].ToArray()).ToArray();
                        reply = "{\"hash\":\"h1\",\"key\":\"k\"}";
                    }
                    else
                    {
                        status = 400;
                        reply = "{\"error\":\"bad request\"}";
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    ctx.Response.StatusCode = status;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            });
            server.IsBackground = true;
            server.Start();
            try
            {
                var task = new TaskInfo { FilePath = file, FileSize = content.Length, CloudKey = "dir/a b.bin", CloudToken = "tok", Status = TaskStatusEnum.Start };
                task.BlockExtra = new BlkputExtra(2)
                {
                    ChunkSize = 3,
                    Blocks = new[]
                    {
                        new BlkputRet { Index = 0, Offset = 0, Length = 8 },
                        new BlkputRet { Index = 1, Offset = 8, Length = 8 },
                        new BlkputRet { Index = 2, Offset = 16, Length = 4 },
                    }
                };
                var client = new QiniuClient(task) { UpHost = host };
                client.Start();

                Assert.Equal(TaskStatusEnum.Completed, task.Status);
                Assert.All(task.BlockExtra.Blocks, b => Assert.True(b.OK));
                Assert.Equal(content, madeFile);
                Assert.Equal("dir/a b.bin", madeKey);
                Assert.Equal("h1", task.CloudHash);
                Assert.Equal(100, task.ProgressValue);
            }
            finally
            {
                http.Stop();
                File.Delete(file);
            }
        }
    }
}
