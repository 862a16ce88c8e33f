// The local bridge: an MCP server over stdio whose run_python tool runs code in the Blender given
// by --blender, a fresh background Blender for each call.
import { McpServer } from "@modelcontextprotocol/sdk/server/mcp.js";
import { StdioServerTransport } from "@modelcontextprotocol/sdk/server/stdio.js";
import { parseArgs } from "node:util";
import { z } from "zod";
import { runPython } from "./blender.mjs";

const { blender } = parseArgs({ options: { blender: { type: "string" } } }).values;
const server = new McpServer({ name: "blender", version: "1.0.0" });
server.registerTool("run_python", { description: "Run Python in Blender and return what Blender printed.", inputSchema: { code: z.string() } }, async ({ code }) => {
  const { ok, output } = await runPython(blender, code);
  return { content: [{ type: "text", text: output }], isError: !ok };
});
await server.connect(new StdioServerTransport());
