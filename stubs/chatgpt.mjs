// Stand-in for ChatGPT desktop, which cannot be had here. Like the desktop app, it reads
// %APPDATA%\ChatGPT\mcp.json and starts the "blender" local MCP server with its command and args;
// then it calls run_python with the code given as its argument, prints the text, and exits 1 on an
// error. Use: node stubs/chatgpt.mjs "import bpy; print(bpy.app.version_string)"
import { Client } from "@modelcontextprotocol/sdk/client/index.js";
import { StdioClientTransport } from "@modelcontextprotocol/sdk/client/stdio.js";
import { readFileSync } from "node:fs";
import { join } from "node:path";

const { blender } = JSON.parse(readFileSync(join(process.env.APPDATA, "ChatGPT", "mcp.json"), "utf8")).mcpServers;
const client = new Client({ name: "chatgpt-desktop-stand-in", version: "1.0.0" });
await client.connect(new StdioClientTransport(blender));
const result = await client.callTool({ name: "run_python", arguments: { code: process.argv[2] } });
console.log(result.content.map((part) => part.text).join("\n"));
await client.close();
process.exitCode = result.isError ? 1 : 0;
